/*
 * An error message placed over a form. When asked to, it waits, fades out and destroys itself.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class FormValidationMessage : MonoBehaviour
    {
        [SerializeField]
        private RectTransform messagePanel;

        [SerializeField]
        private RectTransform messagePanelBackground;

        [SerializeField]
        private TextMeshProUGUI text;
        
        private CanvasGroup canvasGroup;

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public void setMessage(RectTransform formRectTransform, string message, bool autoHide)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            rectTransform.SetParent(formRectTransform, false);
            // The last sibling draws on top of the form's other children.
            rectTransform.SetAsLastSibling();

            text.text = message;

            // Without autoHide the message stays until its object or its parent is destroyed.
            if (autoHide)
            {
                StartCoroutine(animateHide());
            }
        }
        

        private IEnumerator animateHide()
        {
            // The message stays visible for five real seconds, then fades over one second and is
            // destroyed.
            yield return new WaitForSecondsRealtime( 5.0f );

            float t = 0.0f;
    
            while ( t < 1.0f )
            {
                t = Mathf.Clamp01( t + Time.unscaledDeltaTime );

                canvasGroup.alpha = 1.0f - t;
        
                yield return null;
            }
    
            Destroy(gameObject);
        }
    }
}
