/*
 * Cross-fades between two stacked images each time the weather changes, loading the current
 * weather sprite into the spare one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class WeatherCurrentVisualizer : MonoBehaviour
    {
        public Image[] weatherImages;
        private int activeImageIndex;
        
        void Awake()
        {
            EventManager.Instance.OnWeatherChanged += onWeatherChanged;
        }

        private void onWeatherChanged()
        {
            // Coroutines cannot start on an inactive object, so changes that arrive while it is
            // hidden are not animated.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(animateWeatherChange());
            }
        }

        IEnumerator animateWeatherChange()
        {
            // Alternates between indices 0 and 1, so only the first two images are used; an active
            // index of 0 gives a next index of 1.
            int nextImageIndex = (activeImageIndex + 1) % 2;
            Image nextImage = weatherImages[nextImageIndex];
            Image currentImage = weatherImages[activeImageIndex];
            
            
            nextImage.sprite = GameController.Instance.park.weatherController.getCurrentWeatherSprite();
            nextImage.gameObject.SetActive(true);
            // As first sibling, the new image draws behind the current one; it fades in over about
            // one unscaled second, then the current image fades out over another.
            nextImage.transform.SetAsFirstSibling();
            
            
            float t = 0;
            while (t < 1.0f)
            {
                t += Time.unscaledDeltaTime;
                Color color = nextImage.color;
                color.a = Mathf.Lerp(0, 1, t);
                nextImage.color = color;
                yield return null;
            }
            
            t = 0;
            while (t < 1.0f)
            {
                t += Time.unscaledDeltaTime;
                Color color = currentImage.color;
                color.a = Mathf.Lerp(1, 0, t);
                currentImage.color = color;
                yield return null;
            }
            
            currentImage.gameObject.SetActive(false);
            // The faded image is deactivated and becomes the spare for the next change.
            activeImageIndex = nextImageIndex;
        }
    }
}
