/*
 * Shows the satisfaction rate and collected thoughts for one object of any type that has a
 * satisfaction rate. setObject points the thoughts list at the object, draws the stats once and
 * subscribes updateStats to the object's satisfaction-change main-thread event, and onWindowClose
 * removes that handler from whatever getObject returns. updateStats uses the same rate for the
 * percentage text, the slider position and the slider fill colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class ObjectOpinionsTab<T> : ObjectInfoTab<T> where T : SerializedMonoBehaviour, IOpinionableObject
    {
        [SerializeField]
        private PaletteGradient sliderColorPaletteGradient;

        [SerializeField]
        private Slider satisfactionSlider;

        [SerializeField]
        private TextMeshProUGUI satisfactionPercentText;

        [SerializeField]
        private CollectedThoughtsList collectedThoughtsList;

        public override void setObject(T t)
        {
            base.setObject(t);

            collectedThoughtsList.setThoughtsTarget(t);
            updateStats();

            t.OnSatisfactionRateChanged.mainThreadEvent += updateStats;
        }
        
        protected override void onWindowClose(UIWindowFrame window)
        {
            getObject().OnSatisfactionRateChanged.mainThreadEvent -= updateStats;
        }

        private void updateStats()
        {
            // The rate serves both as the slider's normalized value and as the gradient sample
            // point, so 0.75 puts the slider at three quarters and takes the colour from 75% along
            // the gradient.
            float satisfactionRate = getObject().getSatisfactionRate();

            satisfactionPercentText.text = TextUtility.formatPercentage(satisfactionRate);
            satisfactionSlider.normalizedValue = satisfactionRate;
            satisfactionSlider.fillRect.GetComponent<Image>().color =
                sliderColorPaletteGradient.gradient.Evaluate(satisfactionRate);
        
        }
    }
}
