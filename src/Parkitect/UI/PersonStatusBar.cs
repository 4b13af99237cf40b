using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// A bar for one need between 0 and 1 that eases toward a new value and shows an arrow for the
    /// direction of the last change.
    /// </summary>
    public class PersonStatusBar : MonoBehaviour
    {
        [SerializeField] private Image fillImage;

        [SerializeField] private GameObject arrowUp;

        [SerializeField] private GameObject arrowDown;

        private float shownValue;
        private float startValue;
        private float arrowValue = -1f;

        /// <summary>
        /// t runs from 0 to 1 over one ease; at 1 the bar shows the value and the next ease starts
        /// from there.
        /// </summary>
        public void lerpValue(float value, float t)
        {
            shownValue = Mathf.Lerp(startValue, value, t);
            if (t >= 1f)
            {
                startValue = value;
            }
            if (fillImage != null)
            {
                fillImage.fillAmount = shownValue;
            }
        }

        /// <summary>
        /// The first call only records the value; changes smaller than 0.005 hide both arrows.
        /// </summary>
        public void updateArrowIndicator(float value)
        {
            float delta = arrowValue < 0f ? 0f : value - arrowValue;
            arrowValue = value;
            if (arrowUp != null)
            {
                arrowUp.SetActive(delta > 0.005f);
            }
            if (arrowDown != null)
            {
                arrowDown.SetActive(delta < -0.005f);
            }
        }
    }
}
