/*
 * Fills a panel with a slider and percentage label for each park rating category and the overall
 * rating, plus a list of recent rating entries and a crash notice. While enabled it listens for
 * park-rating changes. Each change rebuilds the entry list and restarts a coroutine that eases
 * every bar toward its current value over about ten unscaled seconds. On enable the bars are also
 * snapped straight to their values. ParkRatingTooltip derives from this class.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkRatingBarsUpdater : MonoBehaviour
    {
        public TextMeshProUGUI happinessRatingValueText;
        public Slider happinessRatingBar;
        public TextMeshProUGUI tirednessRatingValueText;
        public Slider tirednessRatingBar;
        public TextMeshProUGUI hungerRatingValueText;
        public Slider hungerRatingBar;
        public TextMeshProUGUI thirstRatingValueText;
        public Slider thirstRatingBar;
        public TextMeshProUGUI experiencesRatingValueText;
        public Slider experiencesRatingBar;
        public TextMeshProUGUI decorationRatingValueText;
        public Slider decorationRatingBar;
        public TextMeshProUGUI pricesRatingValueText;
        public Slider pricesRatingBar;
        public TextMeshProUGUI cleanlinessRatingValueText;
        public Slider cleanlinessRatingBar;
        public TextMeshProUGUI overallRatingEffectsText;
        public TextMeshProUGUI overallRatingValueText;
        public Slider overallRatingBar;
        
        public Transform parkRatingParent;
        

        /// <summary>
        /// Empty here; virtual so ParkRatingTooltip can override it and call base.Awake.
        /// </summary>
        protected virtual void Awake()
        {
            
        }
        
        private void OnEnable()
        {
            EventManager.Instance.OnParkRatingChanged += updateParkRatings;
            
            // Rebuilds the entries and starts the eased animation, then updateRatings with 1 sets
            // each bar exactly to its target, since Lerp at t 1 returns the target.
            updateParkRatings();
            updateRatings(1f);
        }

        private void OnDisable()
        {
            // While the game is quitting, the handler stays subscribed and nothing else runs.
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }

            EventManager.Instance.OnParkRatingChanged -= updateParkRatings;
        }

        private void updateParkRatings()
        {
            // Destroy takes effect at the end of the frame, so the old entries are still children
            // while the new ones are added, and they are gone before rendering.
            foreach (Transform child in parkRatingParent)
            {
                Destroy(child.gameObject);
            }

            foreach (var ratingSet in GameController.Instance.park.parkInfo.getRecentParkRatings())
            {
                var parkRatingEntry = Instantiate(UIAssetManager.Instance.parkRatingGO);
                parkRatingEntry.SetRating(ratingSet);
                // Passing false keeps the prefab's local layout instead of its world position.
                parkRatingEntry.transform.SetParent(parkRatingParent, false);
            }
                
            // Only a recent crash adds text; an empty result hides the label entirely.
            string effectsText = string.Empty;
            if (GameController.Instance.park.parkInfo.HasRecentCrashes)
            {
                effectsText += I18N.GetString("There has been a crash recently!");
            }

            if (effectsText != string.Empty)
            {
                overallRatingEffectsText.gameObject.SetActive(true);
                overallRatingEffectsText.text = effectsText;
            }
            else
            {
                overallRatingEffectsText.gameObject.SetActive(false);
            }
            

            
            // Stopping by name matches the name-based start, so a new change restarts the
            // animation from t 0 instead of running a second copy.
            StopCoroutine("animateUpdateRating");
            
            
            StartCoroutine("animateUpdateRating");
        }

        private IEnumerator animateUpdateRating()
        {
            float t = 0f;
            while (t < 1f)
            {
                // Dividing by 10 stretches t from 0 to 1 over about ten unscaled seconds.
                t += Time.unscaledDeltaTime / 10f;
            
                updateRatings(t);
                yield return null;
            }
        }

        private void updateRatings(float t)
        {
            // Each call moves a bar the fraction t of its remaining gap while t grows, so bars
            // move slowly at first and land on the target at the end; each label shows the bar's
            // value, so the text follows the animation.
            happinessRatingBar.value = Mathf.Lerp(happinessRatingBar.value,GameController.Instance.park.parkInfo.RatingHappiness,t);
            happinessRatingValueText.text = TextUtility.formatPercentage(happinessRatingBar.value, 0);
            tirednessRatingBar.value = Mathf.Lerp(tirednessRatingBar.value,GameController.Instance.park.parkInfo.RatingTiredness,t);
            tirednessRatingValueText.text = TextUtility.formatPercentage(tirednessRatingBar.value, 0);
            hungerRatingBar.value = Mathf.Lerp(hungerRatingBar.value,GameController.Instance.park.parkInfo.RatingHunger,t);
            hungerRatingValueText.text = TextUtility.formatPercentage(hungerRatingBar.value, 0);
            thirstRatingBar.value = Mathf.Lerp(thirstRatingBar.value,GameController.Instance.park.parkInfo.RatingThirst,t);
            thirstRatingValueText.text = TextUtility.formatPercentage(thirstRatingBar.value, 0);
            experiencesRatingBar.value = Mathf.Lerp(experiencesRatingBar.value,GameController.Instance.park.parkInfo.RatingExperiences,t);
            experiencesRatingValueText.text = TextUtility.formatPercentage(experiencesRatingBar.value, 0);
            decorationRatingBar.value = Mathf.Lerp(decorationRatingBar.value,GameController.Instance.park.parkInfo.RatingDecoration,t);
            decorationRatingValueText.text = TextUtility.formatPercentage(decorationRatingBar.value, 0);
            pricesRatingBar.value = Mathf.Lerp(pricesRatingBar.value,GameController.Instance.park.parkInfo.RatingPriceSatisfaction,t);
            pricesRatingValueText.text = TextUtility.formatPercentage(pricesRatingBar.value, 0);
            cleanlinessRatingBar.value = Mathf.Lerp(cleanlinessRatingBar.value,GameController.Instance.park.parkInfo.RatingCleanliness,t);
            cleanlinessRatingValueText.text = TextUtility.formatPercentage(cleanlinessRatingBar.value, 0);
            overallRatingBar.value = Mathf.Lerp(overallRatingBar.value,GameController.Instance.park.parkInfo.getOverallRating(),t);
            overallRatingValueText.text = TextUtility.formatPercentage(overallRatingBar.value, 0);
        }
    }
}
