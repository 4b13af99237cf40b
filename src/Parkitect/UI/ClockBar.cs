/*
 * Drives a radial clock image whose fill shows the part of the current month still to come, and
 * places a tooltip on an arc around it. Start launches one endless coroutine that polls the
 * calendar each frame and eases the fill toward 1 minus the month progress. On a month rollover
 * the coroutine resets the fill to full and fades the image back in. Pointer events here and in
 * DateVisualizer show or hide the tooltip, and while it reports itself active the coroutine keeps
 * moving it along with the fill.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ClockBar : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Radius, and angle limits in degrees, of the arc in this object's local space on which
        /// the tooltip sits.
        /// </summary>
        public float tooltipLocationRadius = 180;
        public float minTooltipAngle        = 26;
        public float maxTooltipAngle        = 78;
        
        public ClockbarTooltip clockbarTooltip;
        private Image monthProgressImage;
        private float previousMonthProgress;
        
        private void Awake()
        {
            monthProgressImage = GetComponent<Image>();
        }

        private void Start()
        {
            StartCoroutine(updateMonthProgress());
        }

        private IEnumerator updateMonthProgress()
        {
            Color fillColor = monthProgressImage.color;
            Color emptyColor = fillColor;
            emptyColor.a = 0f;
            
            // Seeded before the loop so the first frame does not see a drop in progress and replay
            // the rollover fade.
            previousMonthProgress = Calendar.getMonthProgress();
            monthProgressImage.fillAmount = 1f - previousMonthProgress;
                
            while (true)
            {
                float newMonthProgress = Calendar.getMonthProgress();

                // A drop in progress means a new month started, e.g. 0.98 followed by 0.01.
                if (newMonthProgress < previousMonthProgress)
                {
                    monthProgressImage.fillAmount = 1f;
                    // Fades alpha from 0 back to the original color over about one unscaled second
                    // while the fill keeps easing toward its target.
                    float t = 0f;
                    while (t < 1f)
                    {
                        t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
                        monthProgressImage.color = Color.Lerp(emptyColor, fillColor, t);
                        updateFillAmount(1f - Calendar.getMonthProgress());
                        if(clockbarTooltip.getIsActive())
                            updateTooltip();
                        yield return null;
                    }
                }
                
                updateFillAmount(1f - newMonthProgress);
                if(clockbarTooltip.getIsActive())
                    updateTooltip();
                
                previousMonthProgress = newMonthProgress;
            
            
                yield return null;
            } 
        }

        private void updateFillAmount(float fillAmount)
        {
            // Closes only the fraction Time.deltaTime of the remaining gap each frame, so at 60
            // frames per second the fill moves about 1.7 percent of the way per frame.
            monthProgressImage.fillAmount = Mathf.Lerp(monthProgressImage.fillAmount, fillAmount, Time.deltaTime);
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            showTooltip();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hideTooltip();
        }

        public void showTooltip()
        {
            clockbarTooltip.show();
            updateTooltip();
        }

        public void hideTooltip()
        {
            clockbarTooltip.hide();
        }
        
        private void updateTooltip()
        {
            clockbarTooltip.rectTransform.position = getTooltipLocation(1f-Calendar.getMonthProgress());
            clockbarTooltip.rectTransform.ForceUpdateRectTransforms();
        }
        
        private Vector3 getTooltipLocation(float rating)
        {
            // Maps the fill linearly onto 0 to 90 degrees and clamps it to the limits: with the
            // defaults, 0.5 gives 45 degrees and a local point near (127, 127), while 0.1 gives 9
            // degrees, raised to 26.
            float angle = rating * Mathf.PI / 2f * Mathf.Rad2Deg;
            angle = Mathf.Clamp(angle, minTooltipAngle, maxTooltipAngle) * Mathf.Deg2Rad;
            Vector3 relativeTooltipPosition = new Vector3(tooltipLocationRadius*Mathf.Cos(angle), tooltipLocationRadius*Mathf.Sin(angle),0f);
            return transform.TransformPoint(relativeTooltipPosition);
        }
    }
}
