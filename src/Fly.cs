/*
 * Animates a single fly around a point near its parent. It bobs up and down on a sine wave and
 * circles at a radius that follows its height, always facing the main camera. Once Kill is called
 * it spirals upward faster and faster and is destroyed above local height 10. The component is
 * disabled while none of its renderers are visible, so it does no work off screen.
 */
using UnityEngine;

public class Fly : MonoBehaviour
{
        private float maxFlightHeight;
        private float speed;
        private float heightPhaseOffset;
        private float circlePhaseOffset;
        private float radiusPhaseOffset;
        private float spiralCount;
        private float killVelocity;

        private bool killed;

        private Vector3 landingPos;

        private float r;

        private void Awake()
        {
                // Starts disabled; Unity calls OnBecameVisible, which re-enables it, once a
                // renderer on this object becomes visible.
                OnBecameInvisible();

                heightPhaseOffset = Random.Range(0f, 2 * Mathf.PI);
                circlePhaseOffset = Random.Range(0f, 2 * Mathf.PI);
                radiusPhaseOffset = Random.Range(0f, 2 * Mathf.PI);

                spiralCount = Random.Range(2f, 4f);
                // The speed is 1.5 to 3, with a random sign that reverses the direction of
                // circling.
                speed = Random.Range(1.5f, 3f) * (Random.Range(0, 2) == 0 ? -1 : 1);
                maxFlightHeight = Random.Range(0.2f, 0.4f);
                landingPos.y = 0.05f;
                landingPos.x = Random.Range(-0.1f, 0.1f);
                landingPos.z = Random.Range(-0.1f, 0.1f);
        }

        private void Update()
        {
                Camera mainCam = Camera.main;
                if (mainCam == null)
                {
                        return;
                }

                Vector3 position = transform.localPosition;

                // While killed, the upward speed grows by 0.5 per second every second and the
                // radius widens by 0.05 per second.
                if (killed)
                {
                        position.y += killVelocity * Time.deltaTime;
                        r += Time.deltaTime / 20;
                        killVelocity += Time.deltaTime / 2;

                        if (position.y > 10f)
                        {
                                Destroy(gameObject);
                        }
                }
                else
                {
                        // The height ranges from landingPos.y up to landingPos.y plus
                        // maxFlightHeight; for example, a maximum of 0.3 gives 0.05 to 0.35.
                        position.y = landingPos.y + (1f + Mathf.Sin(Time.time * speed + heightPhaseOffset)) / 2 *
                                maxFlightHeight;
                        // The radius swings between plus and minus half the height; a negative r
                        // places the fly on the opposite side of the circle.
                        r = position.y / 2 * Mathf.Sin((Time.time / 4) * speed + radiusPhaseOffset);
                }

                position.x = landingPos.x + r * Mathf.Cos(Time.time * speed * spiralCount + circlePhaseOffset);
                position.z = landingPos.z + r * Mathf.Sin(Time.time * speed * spiralCount + circlePhaseOffset);

                transform.localPosition = position;

                // Advancing the offsets by deltaTime makes each phase run slightly faster than
                // speed alone would.
                heightPhaseOffset += Time.deltaTime;
                circlePhaseOffset += Time.deltaTime;
                radiusPhaseOffset += Time.deltaTime;

                transform.forward = mainCam.transform.position - transform.position;
        }

        private void OnBecameVisible()
        {
                enabled = true;
        }

        private void OnBecameInvisible()
        {
                enabled = false;
        }

        public void Kill()
        {
                killed = true;
        }
}
