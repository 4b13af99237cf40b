/*
 * Registers the canvas with GameController and shows or hides it through its CanvasGroup's alpha,
 * interactability and raycast blocking. The change can be instant or faded over about a third of a
 * second of unscaled time. When modifyingSuperBlurUI is set, the alpha is mirrored into the global
 * shader float _SuperBlurUITransparency, which is reset to 1 on Awake and OnDestroy.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Parkitect.UI
{
	[RequireComponent(typeof(Canvas))]
	[RequireComponent(typeof(CanvasGroup))]
	public class UICanvas: MonoBehaviour
	{
		/// <summary>
		/// Each tag is a distinct bit, so a canvas can carry several tags at once.
		/// </summary>
		[Flags]
		public enum UICanvasTag
		{
			Menu = 1,
			Windows = 2,
			Notification = 4,
			WorldOverlay = 8,
			WorldSpace = 16,
			Tutorial = 64,
			GameUI = 32
		}
		[EnumFlags]
		public UICanvasTag uiCanvasTag;

		[SerializeField]
		private bool modifyingSuperBlurUI = false;

		public Canvas canvas { get; private set; }
		public bool isVisible { get; private set; }

		private int superBlurUITransparencyPropertyID;
		private CanvasGroup canvasGroup;
		private Coroutine animateHideShowCoroutine;

		#region Methods

		private void Awake()
		{
			// The canvas is assumed visible at start, so a first setIsVisible(true) does nothing.
			isVisible = true;

			canvas = GetComponent<Canvas>();
			canvasGroup = GetComponent<CanvasGroup>();

			// Registration is skipped when no GameController instance exists.
			if(GameController.Instance != null)
				GameController.Instance.addUICanvas(this);

			if(modifyingSuperBlurUI) {
				this.superBlurUITransparencyPropertyID = Shader.PropertyToID("_SuperBlurUITransparency");
				Shader.SetGlobalFloat(this.superBlurUITransparencyPropertyID, 1f);
			}
		}

		private void OnDestroy()
		{
			if(modifyingSuperBlurUI) {
				Shader.SetGlobalFloat(this.superBlurUITransparencyPropertyID, 1f);
			}
		}

		public void setIsVisible(bool isVisible, bool animate = true)
		{
			if(this.isVisible == isVisible)
				return;

			this.isVisible = isVisible;

			if(isVisible) {
				if(UIMenuController.Instance?.clockBarBG != null) {
					UIMenuController.Instance.clockBarBG.gameObject.SetActive(false);
					UIMenuController.Instance.clockBarBG.gameObject.SetActive(true);
				}
			}

			// Input is switched at once while alpha may still be fading, so a hiding canvas stops
			// taking clicks immediately.
			canvasGroup.interactable = isVisible;
			canvasGroup.blocksRaycasts = isVisible;

			if(isVisible) {

				// Any running fade is stopped so a show and a hide never run together.
				if(animateHideShowCoroutine != null) {
					this.StopCoroutine(animateHideShowCoroutine);
				}

				if(animate) {
					animateHideShowCoroutine = this.StartCoroutine(animateShow());
				} else {
					canvasGroup.alpha = 1f;
				}
			} else {
				if(animateHideShowCoroutine != null) {
					this.StopCoroutine(animateHideShowCoroutine);
				}

				if(animate) {
					animateHideShowCoroutine = this.StartCoroutine(animateHide());
				} else {
					canvasGroup.alpha = 0f;
				}
			}

			// For an animated change, this writes the alpha at the start of the fade, and the
			// coroutine updates it after that.
			if(modifyingSuperBlurUI)
				Shader.SetGlobalFloat(this.superBlurUITransparencyPropertyID, canvasGroup.alpha);
		}

		private IEnumerator animateHide()
		{
			float t = 0;
			while(t < 1) {
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 3f);
				// Lerps from the current alpha with a rising t, so the fade eases out and reaches
				// exactly 0 when t hits 1.
				canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, 0f, t);

				if(modifyingSuperBlurUI)
					Shader.SetGlobalFloat(this.superBlurUITransparencyPropertyID, canvasGroup.alpha);

				yield return null;
			}
		}

		private IEnumerator animateShow()
		{
			float t = 0;
			while(t < 1) {
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 3f);
				canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, 1f, t);

				if(modifyingSuperBlurUI)
					Shader.SetGlobalFloat(this.superBlurUITransparencyPropertyID, canvasGroup.alpha);

				yield return null;
			}
		}

		#endregion Methods
	}
}
