/*
 * A world-space text label with an extra secondary text field. It fades in from transparent over
 * one second of real time, starting when it awakes. Clamping lets the last frame set alpha to
 * exactly 1, which ends the loop.
 */
using System.Collections;
using UnityEngine;

namespace Parkitect.UI
{
    public class CoasterStatLabel : UIWorldSpaceText
    {
        public TMPro.TextMeshProUGUI secondaryText;

        protected override void Awake()
        {
            base.Awake();
            StartCoroutine(animateFadeIn());
        }

        IEnumerator animateFadeIn()
        {
            float t = 0f;
            while (t < 1f)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
                canvasGroup.alpha = Mathf.Lerp(0f, 1f, t);
                
                yield return null;
            }
        }
    }
}
