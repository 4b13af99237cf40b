using System.Globalization;
using TMPro;
using UnityEngine;

namespace Parkitect.UI    {

/// <summary>
/// Validates and inputs from a InputField that represents a float value
/// </summary>
public class InputFieldValidatorFloat : AbstractInputFieldValidator
{
	/// <summary>
	/// Amount of decimal places that are allowed when typing a float
	/// </summary>
	[Range(1, 2)] public int precision = 2;
	
	public float minValue;
	public float maxValue;
	public OnFloatValueSetEvent onValueSet;

	// textfield enters entering anything
	public override void validate(string text)
	{
		float result;
		// Parsed in the current culture, so separators follow the player's locale; unparsable text
		// becomes 0 before clamping.
		if (!float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out result))
		{
			result = 0f;
		}

		validate(result);
	}
	
	public override void validate(float value)
	{
		float validatedValue = Mathf.Clamp(value, minValue, maxValue);

		float precisionPow = Mathf.Pow(10f, precision);
		// With precision 2, 3.14159 becomes 314.159, rounds to 314, and ends as 3.14.
		validatedValue = Mathf.Round(validatedValue * precisionPow) / precisionPow;
		
		// Always shows two decimals whatever precision is set to.
		inputField.text = validatedValue.ToString("N2");
		onValueSet.Invoke(validatedValue);
	}
	
}

}
