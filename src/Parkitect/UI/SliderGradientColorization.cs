/*
 * Tints a sibling Slider's fill Image from a PaletteGradient by the slider's normalized value. The
 * tint is set once in Awake and again on every value change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SliderGradientColorization : MonoBehaviour
    {
        public PaletteGradient gradient;
        public bool inverted;

        private Slider slider;

        private void Awake()
        {
            this.slider = this.GetComponent<Slider>();
            this.slider.onValueChanged.AddListener(value =>
            {
                this.updateColor();
            });
            this.updateColor();
        }

        private void updateColor()
        {
            var normalizedValue = this.slider.normalizedValue;
            if (this.inverted)
                normalizedValue = 1 - normalizedValue;
            
            var img = this.slider.fillRect.GetComponent<Image>();
            img.color = this.gradient.gradient.Evaluate(normalizedValue);
        }
    }
}
