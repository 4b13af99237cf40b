/*
 * Rotates the object about its local X axis each frame and fades the key and fill lights relative
 * to the intensities captured at Start.
 */
using UnityEngine;

public class DaynightRotator : MonoBehaviour
{
    public bool rotatorEnabled = true;
    public float rotationSpeed = 2f;

    public Light keyLight;
    public Light fillLight;

    private float keyIntensity;
    private float fillIntensity;

    private float fadeTime = 0f;

    private void Start()
    {
        keyIntensity = keyLight.intensity;
        fillIntensity = fillLight.intensity;
    }

	void Update()
    {
        if (rotatorEnabled)
        {
            transform.Rotate(Vector3.right * (Time.deltaTime * rotationSpeed));
        }
			
        // Lights fade toward zero only when the Y angle is exactly 180, and toward their start
        // intensities otherwise. fadeTime is shared by both branches and only grows, so after two
        // seconds it reaches 1 and the lights stay at whichever end the current branch targets.
        if (transform.eulerAngles.y == 180f)
        {
            fadeTime += Time.deltaTime * 0.5f;
					
            fillLight.intensity = Mathf.Lerp(fillIntensity, 0f, fadeTime);
            keyLight.intensity = Mathf.Lerp(keyIntensity, 0f, fadeTime);
        }
        else
        {
            fadeTime += Time.deltaTime * 0.5f;
					
            fillLight.intensity = Mathf.Lerp(0f, fillIntensity, fadeTime);
            keyLight.intensity = Mathf.Lerp(0f, keyIntensity, fadeTime);
        }
	}
}
