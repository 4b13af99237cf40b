/*
 * Drives a menu panel that appears and disappears with a scroll animation: an Animator state plays
 * while a coroutine widens or narrows a mask rect between zero and its full width. Awake records
 * the full width before any animation changes it, and Start shows the panel. The buttons open
 * new-game, load or settings windows, or start loading, and each load makes the canvas
 * non-interactive.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CampaignMenu : MonoBehaviour
	{
		private void Awake()
		{
			string text = "Version 1.9d";
			this.versionNameText.text = text;
			// The full width is captured here because both animations lerp to or from it after
			// setting the width to zero or full.
			this.maskRectWidth = this.maskRect.sizeDelta.x;
		}

		private void Start()
		{
			this.show();
		}

		public void toggle()
		{
			if (this.visible)
			{
				this.hide();
				return;
			}
			this.show();
		}

		/// <summary>
		/// The object is activated before the coroutine starts, because Unity cannot start a
		/// coroutine on an inactive GameObject. Any running roll or unroll is stopped so that the
		/// two never fight over sizeDelta.
		/// </summary>
		public void show()
		{
			this.visible = true;
			base.gameObject.SetActive(true);
			if (this.showHideCoroutine != null)
			{
				base.StopCoroutine(this.showHideCoroutine);
			}
			this.showHideCoroutine = base.StartCoroutine(this.animateUnroll());
		}

		private IEnumerator animateUnroll()
		{
			Vector2 size = this.maskRect.sizeDelta;
			size.x = 0f;
			this.maskRect.sizeDelta = size;
			this.scrollAnimator.Play("Unroll");
			// The width grows over 0.43 s after a 0.22 s delay, so it finishes 0.65 s after the
			// Unroll state starts. Realtime waits and unscaled time keep it running while the
			// game's time scale is 0.
			float duration = 0.65f - 0.22f;
			yield return new WaitForSecondsRealtime(0.22f);
			float t = 0f;
			while (t < 1f)
			{
				// For example, at 60 fps each frame adds about 0.0167 / 0.43 ≈ 0.039, so the width
				// is full after about 26 frames.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime / duration);
				size.x = Mathf.Lerp(0f, this.maskRectWidth, t);
				this.maskRect.sizeDelta = size;
				yield return null;
			}
			yield break;
		}

		/// <summary>
		/// Hiding does not deactivate the object here; animateRoll does that at its end. If show
		/// interrupts it, the object stays active.
		/// </summary>
		public void hide()
		{
			this.visible = false;
			if (this.showHideCoroutine != null)
			{
				base.StopCoroutine(this.showHideCoroutine);
			}
			this.showHideCoroutine = base.StartCoroutine(this.animateRoll());
		}

		private IEnumerator animateRoll()
		{
			Vector2 size = this.maskRect.sizeDelta;
			size.x = this.maskRectWidth;
			this.maskRect.sizeDelta = size;
			this.scrollAnimator.Play("Roll");
			// Rolling waits 0.15 s, shrinks the width over 0.43 s, then waits 0.2 s before
			// deactivating the panel.
			yield return new WaitForSecondsRealtime(0.15f);
			float duration = 0.65f - 0.22f;
			float t = 0f;
			while (t < 1f)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime / duration);
				size.x = Mathf.Lerp(this.maskRectWidth, 0f, t);
				this.maskRect.sizeDelta = size;
				yield return null;
			}
			yield return new WaitForSecondsRealtime(0.2f);
			base.gameObject.SetActive(false);
			yield break;
		}

		public void clickStart()
		{
			NewGameWindow newGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<NewGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.newGameWindowGO, null);
			newGameWindow.windowFrame.centerToScreen();
			newGameWindow.savegamePicker.setSavegameManager(SavegameManager.Scenarios);
			// The scenario is loaded in NORMAL mode with the chosen settings. The canvas is then
			// made non-interactive so that no further menu clicks happen during loading.
			newGameWindow.OnStart += delegate(SavegameFile savegameFile, ParkSettings settings)
			{
				Loader.Instance.loadSavegame(savegameFile.path, GameController.GameMode.NORMAL, settings, false, true, true, null, SerializationContext.Context.NORMAL_LOAD);
				this.canvasGroup.interactable = false;
			};
		}

		public void clickLoad()
		{
			LoadGameWindow loadGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<LoadGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.loadGameWindowGO, null);
			loadGameWindow.windowFrame.centerToScreen();
			loadGameWindow.savegamePicker.setSavegameManager(SavegameManager.Savegames);
			loadGameWindow.OnLoad += delegate(SavegameFile savegameFile)
			{
				// Loads in NO_OVERRIDE mode without settings; the fourth argument is true only for
				// content whose source is not EXTERNAL.
				Loader.Instance.loadSavegame(savegameFile.path, GameController.GameMode.NO_OVERRIDE, null, savegameFile.contentSource != AbstractGameContent.ContentSource.EXTERNAL, false, true, null, SerializationContext.Context.NORMAL_LOAD);
				this.canvasGroup.interactable = false;
			};
		}

		public void clickScenarioEditor()
		{
			Loader.Instance.load(GameController.GameMode.SCENARIO_EDITOR);
			this.canvasGroup.interactable = false;
		}

		public void clickSettings()
		{
			// Forces the settings window background fully opaque, whatever alpha the prefab has.
			SettingsWindow settingsWindow = UnityEngine.Object.Instantiate<SettingsWindow>(ScriptableSingleton<UIAssetManager>.Instance.settingsWindowGO);
			Color color = settingsWindow.background.color;
			color.a = 1f;
			settingsWindow.background.color = color;
		}

		public void clickQuit()
		{
			Application.Quit();
		}

		public TextMeshProUGUI versionNameText;

		public RectTransform maskRect;

		public Animator scrollAnimator;

		public CanvasGroup canvasGroup;

		private const float scrollRollAnimationDuration = 0.65f;

		private const float scrollRollAnimationDelay = 0.22f;

		private float maskRectWidth;

		private Coroutine showHideCoroutine;

		private bool visible;
	}
}
