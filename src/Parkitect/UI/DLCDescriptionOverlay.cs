/*
 * Holds one DLC description panel at a time and fades it in and out through the CanvasGroup on the
 * same object. show builds a fresh panel from the DLC's prefab and is ignored while already
 * visible. The shown DLC stays until hide runs, which the panel calls on pointer exit.
 */
using System.Collections;
using UnityEngine;

namespace Parkitect.UI
{
    public class DLCDescriptionOverlay : MonoBehaviour
    {
        private CanvasGroup canvasGroup;
        private Coroutine hideCoroutine;
        private Coroutine showCoroutine;
        private bool visible;

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        internal void show( DLC dlc )
        {
            // While visible, show requests for other DLCs are dropped until hide runs.
            if(visible)
                return;

            visible = true;
            
            // Clears the previous DLC's panel before adding the new one.
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }

            var descr = Instantiate(dlc.descriptionPanel, transform, false);
            descr.setDLC(dlc);
            // Lets the panel call hide when the pointer leaves it.
            descr.overlay = this;

            // A pending hide would otherwise deactivate the object after this show.
            if ( hideCoroutine != null )
            {
                StopCoroutine( hideCoroutine );
                hideCoroutine = null;
            }

            // Activated before the coroutine starts, since Unity can't start coroutines on an
            // inactive object.
            gameObject.SetActive( true );
            showCoroutine = StartCoroutine( animateShowDescriptionPanel() );
        }

        public void hide()
        {
            if(!visible)
             return;
            
            visible = false;
            hideCoroutine = StartCoroutine( animateHideDescriptionPanel() );
        }
        
        private IEnumerator animateShowDescriptionPanel()
        {
            float t = 0.0f;

            while ( t < 1.0f )
            {
                // The fade in takes a quarter second; the fade out below takes an eighth.
                t = Mathf.Clamp01( t + Time.unscaledDeltaTime * 4.0f );

                canvasGroup.alpha = t;
                
                yield return null;
            }
        }

        private IEnumerator animateHideDescriptionPanel()
        {
            float t = 0.0f;

            while (t < 1.0f)
            {
                t = Mathf.Clamp01( t + Time.unscaledDeltaTime * 8.0f);

                canvasGroup.alpha = 1.0f - t;
                
                yield return null;
            }

            // Deactivated only after the fade, so the fade out stays visible.
            gameObject.SetActive( false );
            hideCoroutine = null;
        }
    }
}
