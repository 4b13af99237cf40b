using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class UIUnitInputFieldSpinner : MonoBehaviour, IScrollHandler
	{
		/// <summary>
		/// Seconds between repeated steps while an arrow is held.
		/// </summary>
		private const float delayWhileHolding = 0.3f;

		private UIUnitInputField unitInputField;

		private bool holdingUp = false;
		private bool holdingDown = false;
		private float remainingDelay = 0f;

		private void Awake()
		{
			this.unitInputField = this.GetComponentInParent<UIUnitInputField>();
		}

		/**
		 * Handles change of the input field's value when one of the up/down arrows is held
		 */
		private void Update()
		{
			if (!this.holdingUp && !this.holdingDown)
			{
				return;
			}

			// Unscaled time so holding still repeats while the game is paused or sped up.
			this.remainingDelay -= Time.unscaledDeltaTime;
			if (this.remainingDelay > 0f)
			{
				return;
			}

			// If both arrows are held, up wins.
			if (this.holdingUp)
			{
				this.triggerUp();
			}
			else
			{
				this.triggerDown();
			}
		}

		/**
		 * invokes raise (prevents raising when input field is not interactable)
		 */
		private void triggerUp()
		{
			// A non-interactable field skips the step and leaves remainingDelay unchanged, so
			// Update retries every frame.
			if (!this.unitInputField.inputField.IsInteractable())
			{
				return;
			}

			this.unitInputField.raiseValue();
			this.remainingDelay = delayWhileHolding;
		}

		/**
		 * invokes lowering (prevents lowering when input field is not interactable)
		 */
		private void triggerDown()
		{
			if (!this.unitInputField.inputField.IsInteractable())
			{
				return;
			}

			this.unitInputField.lowerValue();
			this.remainingDelay = delayWhileHolding;
		}

		public void onUpButtonPointerDown()
		{
			this.holdingUp = true;

			// Selecting the field keeps keyboard focus on it while the arrow is pressed; the first
			// step fires immediately, repeats follow after the delay.
			EventSystem.current.SetSelectedGameObject(this.unitInputField.gameObject);
			this.triggerUp();
		}

		public void onUpButtonPointerUp()
		{
			this.holdingUp = false;
		}

		public void onDownButtonPointerDown()
		{
			this.holdingDown = true;

			EventSystem.current.SetSelectedGameObject(this.unitInputField.gameObject);
			this.triggerDown();
		}

		public void onDownButtonPointerUp()
		{
			this.holdingDown = false;
		}

		/**
		 * Called to inform event handler that the pointer scroll wheel has changed
		 */
		public void OnScroll(BaseEventData eventData)
		{
			this.OnScroll((PointerEventData)eventData);
		}

		/// <summary>
		/// Forwards to the field so scrolling over the arrows behaves like scrolling over the
		/// field.
		/// </summary>
		public void OnScroll(PointerEventData eventData)
		{
			this.unitInputField.OnScroll(eventData);
		}
	}
}
