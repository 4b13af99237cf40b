/*
 * Shows a shared slider and text field for picking a size between a minimum and a maximum, and
 * reports each new value through onSizeChanged. launch fetches the single window instance and
 * wires both controls to setCurrentValue, which keeps the slider, the field and the listeners in
 * step.
 */
using UnityEngine;
using 	System.Globalization;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
namespace Parkitect.UI
{
	public class SizeChangerWindow : UIItemEntrySettingsWindowSingleton<SizeChangerWindow>
	{
		public Slider sizeSlider;
		public TMP_InputField sizeInputField;

		private float currentValue;
		
		public event OnSizeChangedHandler onSizeChanged;
		public delegate void OnSizeChangedHandler(float newSize);

		public static SizeChangerWindow launch(float minSize, float maxSize, float currentSize)
		{
			SizeChangerWindow window = getInstance(ScriptableSingleton<UIAssetManager>.Instance.sizeChangerWindowGO);
			window.setup(minSize, maxSize, currentSize);

			return window;
		}

		private void setup(float minSize, float maxSize, float currentSize)
		{
			sizeSlider.onValueChanged.AddListener(delegate(float value) { setCurrentValue(value); });

			sizeInputField.onEndEdit.AddListener(delegate(string stringValue)
			{
				// When parsing fails, TryParse writes 0, which the clamp raises to minSize if
				// minSize is above 0. Typed values outside the range are clamped, so 12 with a
				// range of 1 to 10 becomes 10.
				float value = minSize;

				System.Single.TryParse(
					stringValue,
					NumberStyles.Float,
					CultureInfo.CurrentCulture,
					out value
				);

				value = Mathf.Clamp(value, minSize, maxSize);

				setCurrentValue(value);
			});

			sizeSlider.minValue = minSize;
			sizeSlider.maxValue = maxSize;
			
			setCurrentValue(currentSize);
		}

		public void setCurrentValue(float currentValue)
		{
			// The equality check ends the loop in which setting the slider fires onValueChanged
			// back into this method, and it avoids repeated notifications.
			if (this.currentValue == currentValue)
				return;

			this.currentValue = currentValue;

			// Two decimals in the current culture, the same culture the field's input is parsed
			// with.
			sizeInputField.text = currentValue.ToString(
				"F2",
				CultureInfo.CurrentCulture
			);
			sizeSlider.value = currentValue;

			if (onSizeChanged != null)
				onSizeChanged(currentValue);
		}
	}
}
