using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	/**
	 * Setting/Getting values from velocity input field (km/h or m/s)
	 */
	public class UIVelocityInputField : UIUnitInputField
	{
		public enum Mode
		{
			USER_VELOCITY,
			MS_SQUARED,
		}

		[SerializeField] private Mode mode;

		protected override void Awake()
		{
			base.Awake();

			// The unit label is fixed once in Awake; mode is not re-read afterwards.
			switch (this.mode)
			{
				case Mode.USER_VELOCITY:
					this.unitText.text = TextUtility.getVelocityUnit();
					break;
				case Mode.MS_SQUARED:
					this.unitText.text = "m/s²";
					break;
			}
		}

		/// <summary>
		/// Writes text only and skips the base validators.
		/// </summary>
		public override void setValue(float value)
		{
			switch (this.mode) {
				case Mode.USER_VELOCITY:
					this.inputField.text = TextUtility.formatVelocityValue(value, 2);
					break;
				case Mode.MS_SQUARED:
					// "N2" uses the current culture with group separators, matching the base parse
					// that allows thousands.
					this.inputField.text = value.ToString("N2");
					break;
			}
		}

		/**
		 * convert displayValue (based on mode, e.g. applies unit conversions) to m/s value
		 * @see TextUtility.convertFromDisplayVelocity(value)
		 */
		public override float convertToUnits(float value)
		{
			switch (this.mode)
			{
				case Mode.USER_VELOCITY:
					// Display speed goes back to m/s through TextUtility; acceleration is shown as
					// stored.
					return TextUtility.convertFromDisplayVelocity(value);
				case Mode.MS_SQUARED:
					return value;
				default:
					return value;
			}
		}
	}
}
