/*
 * Info window for a trash bin. It shows the bin's fill level as a slider colored from a palette
 * gradient, plus how often the bin was emptied and the total volume it collected. It subscribes to
 * the bin's OnContentsChanged in onSetupWindow and unsubscribes in OnDestroy, redrawing on each
 * change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class TrashBinInfoWindow : ObjectInfoWindow<TrashBin>
    {
        [SerializeField]
        private PaletteGradient sliderColorPaletteGradient;

        [SerializeField]
        private Slider fillStateSlider;

        [SerializeField]
        private TextMeshProUGUI timesEmptiedText;

        [SerializeField]
        private TextMeshProUGUI totalVolumeText;

        protected override void onSetupWindow()
        {
            base.onSetupWindow();
            getObject().OnContentsChanged += onContentsChanged;
            updateUI();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            getObject().OnContentsChanged -= onContentsChanged;
        }

        private void onContentsChanged()
        {
            updateUI();
        }

        protected override System.Collections.Generic.List<Renderer> getRenderersToHighlight()
        {
            return getObject().getRenderersToHighlight();
        }

        private void updateUI()
        {
            // The same fraction drives both the slider position and the gradient sample, so the
            // fill color follows the fill level.
            float percentage = getObject().Contents / getObject().volume;
            fillStateSlider.normalizedValue = percentage;
            fillStateSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(percentage);
            timesEmptiedText.text = TextUtility.formatNumber(getObject().timesEmptied, 0);
            totalVolumeText.text = TextUtility.formatNumber(getObject().totalCollectedVolume, 2);
        }
    }
}
