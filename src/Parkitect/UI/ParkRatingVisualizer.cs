/*
 * Draws the overall park rating as a radial image whose fill and gradient color follow the rating,
 * and places the ParkRatingTooltip on an arc around it while the pointer hovers. Rating-change and
 * start-of-play events restart a coroutine that eases fill, color and, while the tooltip is
 * active, its position toward the new rating over about ten unscaled seconds. Start sets the fill
 * directly so the ring is correct before any event arrives.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkRatingVisualizer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public float tooltipLocationRadius = 180;
        public float minTooltipAngle        = 26;
        public float maxTooltipAngle        = 78;
        public float tooltipArrowLength     = 25;
        
        public ParkRatingTooltip parkRatingTooltip;
        /// <summary>
        /// Sampled with the eased rating, so 0 maps to the gradient's left end and 1 to its right
        /// end.
        /// </summary>
        public Gradient ratingLevelGradient;
        private Image image;
        private RectTransform rectTransform;
        
        private void Awake()
        {
            image = GetComponent<Image>();
            rectTransform = GetComponent<RectTransform>();

            EventManager.Instance.OnStartPlayingPark += updateRating;
            EventManager.Instance.OnParkRatingChanged += updateRating;
        }

        private void Start()
        {
            image.fillAmount = GameController.Instance.park.parkInfo.getOverallRating();
        }

        private void OnDestroy()
        {
            if (EventManager.Exists)
            {
                EventManager.Instance.OnStartPlayingPark -= updateRating;
                EventManager.Instance.OnParkRatingChanged -= updateRating;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            parkRatingTooltip.show();
            // Places the tooltip at once for the current rating, because the coroutine moves it
            // only while the tooltip reports itself active.
            updateTooltip(GameController.Instance.park.parkInfo.getOverallRating(), 1.0f);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            parkRatingTooltip.hide();
        }

        private void updateRating()
        {
            // Coroutines cannot start on an inactive object, so changes that arrive while it is
            // hidden are not animated.
            if (gameObject.activeInHierarchy)
            {
                StopCoroutine("animateUpdateRating");
                StartCoroutine("animateUpdateRating");
            }
        }

        IEnumerator animateUpdateRating()
        {
            float overallRating = GameController.Instance.park.parkInfo.getOverallRating();
            float t = 0f;
            // Starts from the displayed fill, so a restarted animation carries on from where the
            // last one stopped instead of jumping.
            float lerpedOverallRating = image.fillAmount;
            while (t < 1f)
            {
                t += Time.unscaledDeltaTime / 10f;
                // Each frame closes the fraction t of the remaining gap while t grows, so early
                // frames barely move and the last frames reach the target.
                lerpedOverallRating = Mathf.Lerp(lerpedOverallRating, overallRating, t);
                if(parkRatingTooltip.getIsActive())
                    updateTooltip(lerpedOverallRating, t);
                image.color = ratingLevelGradient.Evaluate(lerpedOverallRating);
                image.fillAmount = lerpedOverallRating;
                yield return null;
            }
        }

        private void updateTooltip(float overallRating, float t)
        {
            parkRatingTooltip.rectTransform.position = getTooltipLocation(overallRating);
            parkRatingTooltip.rectTransform.ForceUpdateRectTransforms();
        }
        
        private Vector3 getTooltipLocation(float rating)
        {
            // A rating of 0.5 gives 45 degrees, inside the default 26 to 78 range, while 0.9 gives
            // 81 degrees and is held at 78.
            float angle = rating * Mathf.PI / 2f * Mathf.Rad2Deg;
            angle = Mathf.Clamp(angle, minTooltipAngle, maxTooltipAngle) * Mathf.Deg2Rad;
            Vector3 relativeTooltipPosition = new Vector3(tooltipLocationRadius*Mathf.Cos(angle), tooltipLocationRadius*Mathf.Sin(angle),0f);
            return transform.TransformPoint(relativeTooltipPosition);
        }
        
        private Vector3 getPointToLocation(float rating)
        {
            float angle = rating * Mathf.PI / 2f;
            Vector3 relativeRingPosition = new Vector3(rectTransform.sizeDelta.x*Mathf.Cos(angle), rectTransform.sizeDelta.x*Mathf.Sin(angle),0f);
            relativeRingPosition = transform.TransformPoint(relativeRingPosition);
            Vector3 normalized = (relativeRingPosition - parkRatingTooltip.transform.position).normalized;
            return parkRatingTooltip.transform.position + normalized * tooltipArrowLength;
        }
    }
}
