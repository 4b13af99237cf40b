/*
 * Base for menu bar toggle buttons that slide up and down to show their state and run subclass
 * hooks when switched on or off. Awake binds an optional key mapping to a Hotkey that flips the
 * Toggle, and that hotkey is registered with HotkeyManager while the component is enabled. Every
 * slide goes through animateMoveTo and is tracked in moveToCoroutine, so each new move stops the
 * previous one first. The resting height is -15, hovered is -12, selected is -6 and hidden is -50;
 * while hidden is set, toggle changes and hover are ignored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public abstract class UIMenuButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// Looked up in InputManager during Awake; an empty value means the button gets no hotkey.
		/// </summary>
		[KeyMapping] public string hotkeyIdentifier;

		private RectTransform rectTransform;
		private Toggle toggle;

		private bool hidden;

		private Hotkey hotkey;

		private Coroutine moveToCoroutine;

		protected abstract void onSelected();
		protected abstract void onDeselected();

		protected virtual void Awake()
		{
			this.toggle = this.GetComponent<Toggle>();
			this.rectTransform = this.GetComponent<RectTransform>();

			if (!string.IsNullOrEmpty(this.hotkeyIdentifier))
			{
				KeyMapping currentMapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping(this.hotkeyIdentifier);

				if (currentMapping != null)
				{
					this.hotkey = new Hotkey(currentMapping);
					// The hotkey acts like a click and flips the toggle state, but does nothing
					// while the toggle is not interactable.
					this.hotkey.onKeyDown = (Hotkey.OnKeyDownHandler)(() =>
					{
						if (this.toggle.IsInteractable())
							this.toggle.isOn = !this.toggle.isOn;
					});
				}
				else
					Debug.LogWarning("Using non-existant hotkey for this menu button: " + this.hotkeyIdentifier);
			}
		}

		private void OnEnable()
		{
			HotkeyManager.Instance.registerHotkey(this.hotkey);
		}

		private void OnDisable()
		{
			if (GameController.Instance.isQuittingGame)
				return;

			HotkeyManager.Instance.unregisterHotkey(this.hotkey);
		}

		public void onChanged()
		{
			// Returns early before Awake has set toggle and while the button is hidden, so a
			// hidden button neither slides nor calls onSelected or onDeselected.
			if (this.toggle == null || this.hidden)
				return;

			if (this.toggle.isOn)
			{
				if (this.moveToCoroutine != null) this.StopCoroutine(this.moveToCoroutine);
				this.moveToCoroutine = this.StartCoroutine(this.animateMoveTo(-6f, 0));
				this.onSelected();
			}
			else
			{
				if (this.moveToCoroutine != null) this.StopCoroutine(this.moveToCoroutine);
				this.moveToCoroutine = this.StartCoroutine(this.animateMoveTo(-15f, 0));
				this.onDeselected();
			}
		}

		protected bool isSelected()
		{
			return this.toggle.isOn;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Hover only lifts an interactable, unselected, visible button. Because of the 0.05 s
			// wait, a pointer that leaves within that time stops the coroutine before the button
			// moves.
			if (this.toggle.IsInteractable() && !this.toggle.isOn && !this.hidden)
			{
				if (this.moveToCoroutine != null) this.StopCoroutine(this.moveToCoroutine);
				this.moveToCoroutine = this.StartCoroutine(this.animateMoveTo(-12f, 0.05f, true));
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (this.toggle.IsInteractable() && !this.toggle.isOn && !this.hidden)
			{
				if (this.moveToCoroutine != null) this.StopCoroutine(this.moveToCoroutine);
				this.moveToCoroutine = this.StartCoroutine(this.animateMoveTo(-15f, 0));
			}
		}

		/// <summary>
		/// Jumps straight to the hidden height, without animating and without deactivating the
		/// GameObject as hide does.
		/// </summary>
		public void hideInstantly()
		{
			this.hidden = true;
			Vector3 position = this.rectTransform.anchoredPosition;
			position.y = -50f;
			this.rectTransform.anchoredPosition = position;
		}

		public void hide()
		{
			this.hidden = true;
			if (this.moveToCoroutine != null) this.StopCoroutine(this.moveToCoroutine);
			this.moveToCoroutine = this.StartCoroutine(this.animateHide());
		}

		public void show()
		{
			this.hidden = false;
			if (this.moveToCoroutine != null) this.StopCoroutine(this.moveToCoroutine);
			// The GameObject is reactivated before the coroutine starts because Unity cannot start
			// a coroutine on an inactive GameObject.
			this.gameObject.SetActive(true);
			this.moveToCoroutine = this.StartCoroutine(this.animateMoveTo(-15f, 0));
		}

		/// <summary>
		/// Writing isOn runs the toggle's change listeners; comparing first avoids a write when the
		/// state already matches.
		/// </summary>
		public void setSelected(bool selected)
		{
			if (this.toggle.isOn != selected)
				this.toggle.isOn = selected;
		}

		/// <summary>
		/// Eases y towards the target each frame by a factor of unscaledDeltaTime * 10, about 0.17
		/// of the remaining gap at 60 fps. From -15 to -6 the gap shrinks 9, 7.5, 6.25 and so on,
		/// then snaps to the target once it is within 0.01. Unscaled time keeps the slide moving
		/// while the time scale is zero.
		/// </summary>
		private IEnumerator animateMoveTo(float targetPosition, float waitTime, bool hovered = false)
		{
			if (waitTime > 0)
				yield return new WaitForSecondsRealtime(waitTime);

			Vector3 position = this.rectTransform.anchoredPosition;

			while (Mathf.Abs(position.y - targetPosition) > 0.01f)
			{
				position.y = Mathf.Lerp(position.y, targetPosition, Time.unscaledDeltaTime * 10f);

				this.rectTransform.anchoredPosition = position;

				yield return null;
			}

			position.y = targetPosition;

			this.rectTransform.anchoredPosition = position;
		}

		private IEnumerator animateHide()
		{
			// Waits for the slide to finish before deactivating, so the button stays visible for
			// the whole move to -50.
			yield return this.StartCoroutine(this.animateMoveTo(-50f, 0f));

			this.gameObject.SetActive(false);
		}
	}
}
