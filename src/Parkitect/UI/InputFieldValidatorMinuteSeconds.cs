/*
 * Turns text such as "5:30" or "5" into a duration in minutes (5.5, 5), clamps it and rounds it to
 * whole seconds. It then rewrites the field as "MM:ss" and reports the minutes through onValueSet.
 * The TMP validator below keeps typing in that shape: it overwrites digits in place, skips over
 * the colon and caps the seconds' tens digit at 5.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Parkitect.UI    {
/// <summary>
/// Validates input that represents a duration in minutes and seconds
/// 
/// Inputs can be entered like this "MM:ss" or simply "MM"
/// </summary>
public class InputFieldValidatorMinuteSeconds : AbstractInputFieldValidator
{
	private Regex inputPattern;

	public float minValue;
	public float maxValue;
	public OnFloatValueSetEvent onValueSet;
	
	private void Awake()
	{
		// Group 1 takes the first one or two digits and group 2 takes up to two digits after an
		// optional colon. "123" therefore reads as 12 minutes and 3 seconds.
		inputPattern = new Regex(@"^(\d{1,2})\:?([0-5]?[0-9]?)", RegexOptions.Multiline);
	}

	// textfield enters entering anything
	public override void validate(string text)
	{
		Match match = inputPattern.Match(text);
		// Fails only when the text doesn't start with a digit, for example when it is empty.
		if (!match.Success)
		{
			// invalid (wrong format of input)
			
			int result;
			// Text that still parses, such as a leading sign or whitespace, is shown as whole
			// minutes without clamping. Otherwise the field is left as typed and nothing is
			// reported.
			if (int.TryParse(text, out result))
			{
				inputField.text = result.ToString("00", CultureInfo.InvariantCulture) + ":00";
				onValueSet.Invoke(result);
			}
			
			return;
		}
		
		// valid
        
		float minutes;
		float.TryParse(match.Groups[1].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out minutes);
		float seconds;
		float.TryParse(match.Groups[2].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out seconds);
		
		minutes = minutes + seconds / 60f;
		
		validate(minutes);
	}
	
	// float: minutes as float
	public override void validate(float value)
	{
		// first round to seconds
        
		value = Mathf.Clamp(value, minValue, maxValue);

		// Rounds to whole seconds: 2.51 min is 150.6 s, which becomes 151 s and then 2.5167 min,
		// displayed as "02:31".
		value = Mathf.Round(value * 60f) / 60f;

		float mins = Mathf.Floor(value);
        float secs = Mathf.Round((value - mins) * 60f);
        
        inputField.text = mins.ToString("00", CultureInfo.InvariantCulture) + ":" + secs.ToString("00", CultureInfo.InvariantCulture);
        onValueSet.Invoke(value);
	}
	
}

[CreateAssetMenu(menuName = "TextMeshPro/InputFieldValidatorMinuteSeconds")]
public class InputFieldValidatorMinuteSecondsTMP : TMP_InputValidator
{
	public override char Validate(ref string text, ref int pos, char ch)
	{
		// With the caret just before the colon, the digit goes to the seconds instead.
		if (pos == 2 && text.Length > 2 && text[2] == ':')
			pos = 3;

		// Past the last digit the caret is pulled back, so further digits overwrite the final
		// seconds digit.
		if (pos > 4)
			pos = 4;
		
		if (!char.IsDigit(ch))
			return '\0';

		// Caps the seconds' tens digit: typing 7 there gives 5.
		if (pos == 3 && int.Parse(ch.ToString()) > 5)
			ch = '5';
		
		var txt = new System.Text.StringBuilder(text);
		txt.Insert(pos, ch.ToString());
		
		// Removing the character after the inserted one makes typing overwrite rather than insert.
		// At pos 4, "12:59" plus '3' becomes "12:53".
		if (txt.Length > pos + 1)
			txt.Remove(pos + 1, 1);
		
		if (pos == 1)
		{
			// After the second minute digit the colon is added and the caret jumps past it. For
			// example "1" plus '2' gives "12:" with the caret at 3.
			if (txt.Length == 2)
				txt.Append(":");

			pos += 2;
		}
		else if (pos < 4)
		{
			pos++;
		}


		text = txt.ToString();
		return ch;
	}
}

}
