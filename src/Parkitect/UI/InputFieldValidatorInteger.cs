/*
 * Restricts an input field to whole numbers within [minValue, maxValue]. Any typed character other
 * than a digit is dropped. validate turns the final text into an int, clamps it, writes it back
 * and reports it through onValueSet.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Parkitect.UI    {

/// <summary>
/// Validates and inputs from a InputField that represents whole numbers
/// </summary>
public class InputFieldValidatorInteger : AbstractInputFieldValidator
{
	public int minValue;
	public int maxValue;
	public OnIntValueSetEvent onValueSet;

	protected override void Awake()
	{
		base.Awake();

		inputField.onValidateInput += validateInput;
	}

	private char validateInput(string text, int charIndex, char addedChar)
	{
		if (addedChar >= '0' && addedChar <= '9')
			return addedChar;
		// Returning '\0' makes the field drop the character, so '-' is rejected as well and
		// negative numbers can't be typed.
		return '\0';
	}

	// textfield enters entering anything
	public override void validate(string text)
	{
		int result;
		// Empty text or text too long for int becomes 0, which is then clamped. With minValue 5 it
		// ends up as 5.
		if(!int.TryParse(text, out result)) 
		{
			result = 0;
		}
		
		validate((float)result);
	}
	
	public override void validate(float value)
	{
		// The cast truncates toward zero, so 7.9 becomes 7 before clamping.
		int validatedValue = Mathf.Clamp((int)value, minValue, maxValue);
		inputField.text = validatedValue.ToString(CultureInfo.InvariantCulture);
		onValueSet.Invoke(validatedValue);
	}
	
}

}
