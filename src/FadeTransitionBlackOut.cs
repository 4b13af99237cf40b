/*
 * Fades the alpha of the first child Image from 1 to 0 over countdown seconds of unscaled time,
 * advancing one step each frame while fade runs as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FadeTransitionBlackOut : MonoBehaviour
{
        private Image image;
        public float countdown = 1;

        private void Awake()
        {
                image = GetComponentInChildren<Image>();
        }

        public IEnumerator fade()
        {
                // The local countdown is progress from 0 to 1, while the field is the duration in
                // seconds. Unscaled time keeps the fade running when Time.timeScale is 0.
                float countdown = 0f;
                Color c = image.color;
                while (countdown < 1)
                {
                        countdown += Time.unscaledDeltaTime / this.countdown;
                        c.a = Mathf.Lerp((float) 1.0, (float) 0, countdown);
                        image.color = c;
                        yield return null;
                }
        }
}
