/*
 * Shows one rating entry as a name plus emoji sprites for its prices and experiences ratings.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkRatingEntry : MonoBehaviour
    {
        public TextMeshProUGUI name;
        public Image prices;
        public Image experiences;
        public Sprite happy;
        public Sprite neutral;
        public Sprite sad;

        public void SetRating(Rating rating)
        {
            name.text = rating.ratingPersonName;
            prices.sprite = getEmojiFor(rating.pricesRating);
            experiences.sprite = getEmojiFor(rating.experiencesRating);
        }

        private Sprite getEmojiFor(float rating)
        {
            // Both thresholds are strict: exactly 0.7 shows neutral and exactly 0.3 shows sad.
            if(rating > 0.7)
                return happy;
            if(rating > 0.3)
                return neutral;
            
            return sad;
        }
    }
}
