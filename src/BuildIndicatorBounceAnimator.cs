/*
 * Pulses the object's x and y scale around its starting scale, leaving z unchanged.
 */
using UnityEngine;

public class BuildIndicatorBounceAnimator : MonoBehaviour
{
    private float scaleRange = 0.05f;
    private float scaleSpeed = 3;

    private float pos;
    private Vector3 defaultScale;

    void Start()
    {
        defaultScale = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {
        pos += Time.unscaledDeltaTime * scaleSpeed;
        var scale = defaultScale;

        // This simplifies to 1 + sin(pos) * scaleRange, so a range of 0.05 swings the scale
        // between 0.95 and 1.05 at 3 radians per second of unscaled time.
        var scaleMultiplier = 1 + (Mathf.Sin(pos) + 1f) * scaleRange - scaleRange;
        scale.x *= scaleMultiplier;
        scale.y *= scaleMultiplier;

        transform.localScale = scale;
    }
}
