/*
 * Slides a saving indicator in from the right while fading it in, and later slides it back out,
 * through two private handlers for save start and save end. Awake parks the panel one width to the
 * right, transparent, with its animator off. Each handler does nothing unless
 * GameController.Instance.finishedSavingGame is true. Each slide stops running coroutines before
 * starting its own, so only one animation moves the panel at a time.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class SavingNotification : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;

        private void Awake()
        {
            this.rectTransform = this.GetComponent<RectTransform>();
            this.canvasGroup = this.GetComponent<CanvasGroup>();

            this.animator.enabled = false;

            Vector2 pos = this.rectTransform.anchoredPosition;
            pos.x = this.rectTransform.rect.width;
            this.rectTransform.anchoredPosition = pos;
            this.canvasGroup.alpha = 0;
        }

        private void onGameSavingStarted()
        {
            if(!GameController.Instance.finishedSavingGame)
                return;
            
            this.slideOut();
        }

        private void onGameSaved()
        {
            if(!GameController.Instance.finishedSavingGame)
                return;
            
            this.slideIn();
        }

        private void slideOut()
        {
            this.StopAllCoroutines();
            this.StartCoroutine(this.animateSlideOut());
        }

        private void slideIn()
        {
            this.StopAllCoroutines();
            this.StartCoroutine(this.animateSlideIn());
        }

        System.Collections.IEnumerator animateSlideOut()
        {
            //wait for the panels to be repositioned by the close/open transition events to get the actual position
            yield return new WaitForEndOfFrame(); 
            
            this.animator.enabled = true;
            
            Vector2 pos = this.rectTransform.anchoredPosition;

            float t = 0;

            while(t < 1)
            {
                // At a rate of 2 the slide takes 0.5 s of unscaled time. The width is read again
                // each frame, so layout changes are followed.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2);
                
                pos.x = Mathfx.QuinticOut(this.rectTransform.rect.width, 0, t);

                this.rectTransform.anchoredPosition = pos;
                this.canvasGroup.alpha = Mathfx.QuinticOut(0, 1, t);
                yield return null;
            }
        }

        System.Collections.IEnumerator animateSlideIn()
        {
            Vector2 pos = this.rectTransform.anchoredPosition;

            float t = 0;
            while(t < 1)
            {
                // At a rate of 10 the panel leaves in 0.1 s, much faster than it appears.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 10);
                
                pos.x = Mathfx.QuinticIn(0, this.rectTransform.rect.width, t);

                this.rectTransform.anchoredPosition = pos;
                yield return null;
            }

            // Restores the Awake state: transparent, with the animator off.
            this.canvasGroup.alpha = 0;
            this.animator.enabled = false;
        }
    }
}
