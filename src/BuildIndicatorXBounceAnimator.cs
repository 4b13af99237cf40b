/*
 * Pulses x and y scale around the starting scale, more strongly and faster than
 * BuildIndicatorBounceAnimator.
 */
using UnityEngine;

public class BuildIndicatorXBounceAnimator : MonoBehaviour
{
	private float scaleRange = 0.25f;
	private float scaleSpeed = 5;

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
		Vector3 scale = defaultScale;

		// With a range of 0.25 the multiplier swings between 0.75 and 1.25, at 5 radians per
		// second of unscaled time.
		var scaleMultiplier = 1f + (Mathf.Sin(pos) + 1f) * scaleRange - scaleRange;
		scale.x *= scaleMultiplier;
		scale.y *= scaleMultiplier;

		transform.localScale = scale;
	}
}
