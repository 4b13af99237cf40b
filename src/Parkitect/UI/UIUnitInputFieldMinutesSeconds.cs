/*
 * Reads "M:SS" or "MM:SS" text as minutes, with the seconds added as a fraction. Text that fails
 * the pattern, including seconds above 59 or three-digit minutes, reads as 0.
 */
using System.Text.RegularExpressions;
using System.Globalization;

namespace Parkitect.UI
{
	/**
	 * Handles Time values in Minutes:Seconds.
	 * Can be used for managing ride durations.
	 */
	public class UIUnitInputFieldMinutesSeconds : UIUnitInputField
	{
		private Regex inputPattern;

		protected override void Awake()
		{
			base.Awake();
			this.inputPattern = new Regex("^(\\d{1,2})\\:([0-5][0-9])$", RegexOptions.Compiled);
		}

		public override float getDisplayedValue()
		{
			var match = this.inputPattern.Match(this.inputField.text);
			if (!match.Success)
			{
				return 0;
			}

			float minutes;
			float seconds;
			float.TryParse(match.Groups[1].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out minutes);
			float.TryParse(match.Groups[2].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out seconds);

			// For example "2:30" gives 2 + 30/60 = 2.5.
			return (float)(minutes + (seconds / 60));
		}
	}	
}
