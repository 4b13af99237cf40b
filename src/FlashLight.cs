/*
 * Plays a short flash: the flash object appears and shrinks from full scale to zero while the
 * light's intensity falls from 2 to 0. The light is enabled only when the park's lights should be
 * on. Calling animateFlash during a flash resets its progress instead of starting a second
 * coroutine.
 */
using System.Collections;
using UnityEngine;

public class FlashLight : MonoBehaviour
{
        public GameObject flash;
        public Light flashLight;
        private Coroutine flashCoroutine;

        private float flashTime;

        protected void Awake()
        {
                flash.gameObject.SetActive(false);
        }

        public void animateFlash()
        {
                flashTime = 0;
                if (flashCoroutine == null)
                {
                        flashCoroutine = StartCoroutine(flashAnim());
                }
        }

        private IEnumerator flashAnim()
        {
                flash.gameObject.SetActive(true);
                flashLight.gameObject.SetActive(GameController.Instance.park.lightsShouldBeOn());

                while (flashTime < 1f)
                {
                        // At 6 units per second the flash lasts about 0.17 s, roughly 10 frames at
                        // 60 fps; Clamp01 makes the last step land exactly on scale 0 and
                        // intensity 0.
                        flashTime = Mathf.Clamp01(flashTime + Time.deltaTime * 6);
                        flash.transform.localScale = Vector3.one * (1 - flashTime);
                        flashLight.intensity = 2f * (1 - flashTime);
                        yield return null;
                }

                flash.gameObject.SetActive(false);
                flashCoroutine = null;
        }
}
