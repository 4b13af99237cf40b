/*
 * Randomly jitters a child light's intensity and this object's local position around the values
 * captured in Awake, once every flickerDelay seconds.
 */
using UnityEngine;

public class LightFlicker : MonoBehaviour
{
    [Range(0, 1f)]
    public float intensityFlickerStrength;

    [Range(0, 1f)]
    public float positionFlickerStrength;

    [Range(0, 1f)]
    public float flickerDelay;

    private Light light;
    private float defaultIntensity;
    private Vector3 defaultPosition;

    /// <summary>
    /// Starts at zero, so the first Update flickers at once; a delay of 0 flickers every frame.
    /// </summary>
    private float flickerCountdown;

    private void Awake()
    {
        this.light = GetComponentInChildren<Light>();
        this.defaultIntensity = this.light.intensity;
        this.defaultPosition = transform.localPosition;
    }

    private void Update()
    {
        this.flickerCountdown -= Time.deltaTime;

        if (this.flickerCountdown < 0)
        {
            if (this.intensityFlickerStrength > 0)
            {
                // Strength only lowers intensity: 0.3 with a default of 2 gives values between 1.4
                // and 2.
                this.light.intensity = this.defaultIntensity * Random.Range(1f - this.intensityFlickerStrength, 1f);
            }

            if (this.positionFlickerStrength > 0)
            {
                transform.localPosition = this.defaultPosition + Random.insideUnitSphere * Random.Range(0, this.positionFlickerStrength);
            }

            this.flickerCountdown = this.flickerDelay;
        }
        
    }
}
