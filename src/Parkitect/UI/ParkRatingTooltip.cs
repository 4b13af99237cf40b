/*
 * A rating panel that fades in and out as a hover tooltip and reuses the inherited bar updates.
 * show activates it and, unless it was already showing, waits a quarter unscaled second before
 * making it visible; hide clears its alpha and deactivates it one frame later.
 */
using System.Collections;
using UnityEngine;

namespace Parkitect.UI
{
    public class ParkRatingTooltip : ParkRatingBarsUpdater
    {
        private CanvasGroup canvasGroup;
        private bool isActive;
        
        public RectTransform rectTransform { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();
            canvasGroup = GetComponent<CanvasGroup>();
            rectTransform = GetComponent<RectTransform>();
        }
        
        public void show()
        {
            // Also stops the inherited rating animation; when the object was inactive, activating
            // it afterwards runs OnEnable, which starts that animation again.
            StopAllCoroutines();
            gameObject.SetActive(true);
            StartCoroutine(animateShow());
        }

        public void hide()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            StopAllCoroutines();
            StartCoroutine(animateHide());
        }
        
        IEnumerator animateShow()
        {
            if (!isActive)
            {
                yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.25f));
            }
            
            isActive = true;
            
            canvasGroup.alpha = 1f;
        }

        IEnumerator animateHide()
        {
            canvasGroup.alpha = 0f;
            yield return null;
            // isActive turns false only here, so getIsActive stays true for one frame after hide,
            // and a show during that frame stops this coroutine before it deactivates anything.
            isActive = false;
            
            gameObject.SetActive(isActive);
        }

        public bool getIsActive()
        {
            return isActive;
        }
    }
}
