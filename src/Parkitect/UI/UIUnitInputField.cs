/*
 * Base for numeric input fields that show a value in one unit and report it in another.
 * getDisplayedValue parses the text, convertToUnits maps it to world units (identity here,
 * overridden by subclasses), and getValue clamps the result at zero unless negatives are allowed.
 * setValue here only runs validators, while subclasses write the text. raiseValue and lowerValue
 * snap the displayed value to the next multiple of changeAmount and hand it to the attached
 * validators, or to setValue when there are none. Scrolling over a focused field triggers them.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	/**
	 * Base component to handle an InputField with units
	 */
	public class UIUnitInputField : MonoBehaviour, IScrollHandler
	{
		private TMP_InputField __inputField;

		public TMP_InputField inputField
		{
			get
			{
				if (this.__inputField == null)
				{
					this.__inputField = this.GetComponent<TMP_InputField>();
				}

				return this.__inputField;
			}
		}

		public TextMeshProUGUI unitText;

		public float changeAmount = 1f; //value changed on up/down events
		public bool allowNegativeValues = false;

		protected virtual void Awake()
		{
		}

		/**
		 * Sets the value of the input field in world units
		 */
		public virtual void setValue(float value)
		{
			//validate new value
			AbstractInputFieldValidator[] validators = this.GetComponents<AbstractInputFieldValidator>();
			foreach (AbstractInputFieldValidator validator in validators)
			{
				validator.validate(value);
			}
		}

		public virtual void setValue(int value)
		{
			setValue((float)value);
		}

		/**
		 * returns current value in world units
		 */
		public virtual float getValue()
		{
			float value = convertToUnits(this.getDisplayedValue());
			if (!this.allowNegativeValues)
			{
				value = Mathf.Max(0f, value);
			}

			return value;
		}

		/**
		 * returns value in displayed units
		 */
		public virtual float getDisplayedValue()
		{
			float parsedValue;
			// A failed parse leaves parsedValue at 0, so empty or non-numeric text reads as 0.
			float.TryParse(this.inputField.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out parsedValue);

			return parsedValue;
		}

		public virtual float convertToUnits(float value)
		{
			return value;
		}

		public void raiseValue()
		{
			if (this.changeAmount == 0f)
			{
				return;
			}

			// Floor then step up: with changeAmount 0.5 and displayed 1.2, floor(2.4) is 2 and
			// 2*0.5+0.5 gives 1.5, while an already aligned 1.5 becomes 2.0.
			float newValue = (float)Math.Floor((decimal)this.getDisplayedValue() / (decimal)this.changeAmount) *
			                 this.changeAmount + this.changeAmount;

			//validate new value
			bool fire = false;
			AbstractInputFieldValidator[] validators = this.GetComponents<AbstractInputFieldValidator>();
			foreach (AbstractInputFieldValidator validator in validators)
			{
				validator.validate(newValue);
				fire = true;
			}

			// Validators get the value in displayed units. It is converted and passed to setValue
			// only when no validator is attached.
			if (!fire)
			{
				this.setValue(this.convertToUnits(newValue));
			}

			ScriptableSingleton<SoundAssetManager>.Instance.uiSpinnerRaise.play2D(-1f);
		}

		public void lowerValue()
		{
			if (this.changeAmount == 0f)
			{
				return;
			}

			// Mirror of raiseValue: 1.2 with step 0.5 gives ceil(2.4)=3, then 3*0.5-0.5 = 1.0.
			float newValue = (float)Math.Ceiling((decimal)this.getDisplayedValue() / (decimal)this.changeAmount) *
			                 this.changeAmount - this.changeAmount;
			if (!this.allowNegativeValues)
			{
				newValue = Mathf.Max(0f, newValue);
			}

			bool fire = false;
			AbstractInputFieldValidator[] validators = this.GetComponents<AbstractInputFieldValidator>();
			foreach (AbstractInputFieldValidator validator in validators)
			{
				validator.validate(newValue);
				fire = true;
			}

			if (!fire)
			{
				this.setValue(this.convertToUnits(newValue));
			}

			ScriptableSingleton<SoundAssetManager>.Instance.uiSpinnerLower.play2D(-1f);
		}

		/**
		 * Raise/lower the value on mouse scroll
		 */
		public void OnScroll(PointerEventData eventData)
		{
			if (!this.inputField.isFocused)
			{
				//Bubble event to parent gameobject. In this context: level up/down in the storage window inputfield of transportation window
				ExecuteEvents.ExecuteHierarchy(this.transform.parent.gameObject, eventData, ExecuteEvents.scrollHandler);
				return;
			}

			// A zero or negative vertical delta counts as a downward step.
			if (eventData.scrollDelta.y > 0)
			{
				this.raiseValue();
			}
			else
			{
				this.lowerValue();
			}
		}
	}
}
