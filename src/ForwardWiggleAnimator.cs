/*
 * Tilts the object toward a random amount along its forward axis, then eases the tilt back to
 * none, restoring the starting rotation before reporting completion.
 */
using System.Collections;
using UnityEngine;

public class ForwardWiggleAnimator : ObjectAnimator
{
	protected override IEnumerator animate()
	{
		Quaternion rotation = base.gameObject.transform.rotation;
		Vector3 velocity = Vector3.zero;
		Vector3 targetVelocity = Random.Range(-0.3f, 0.3f) * base.gameObject.transform.forward;
		// With zero velocity this rotation is the identity, so the object starts untilted.
		base.gameObject.transform.rotation = Quaternion.FromToRotation(Vector3.up, velocity + Vector3.up) * rotation;
		float t = 0f;
		while (t < 1f)
		{
			t += Time.unscaledDeltaTime * 5f;
			velocity = Vector3.Lerp(velocity, targetVelocity, t);
			base.gameObject.transform.rotation = Quaternion.FromToRotation(Vector3.up, velocity + Vector3.up) * rotation;
			yield return null;
		}
		targetVelocity = Vector3.zero;
		t = 0f;
		while (t < 1f)
		{
			// Clamping lets t reach exactly 1, so velocity ends at zero and the original rotation
			// returns.
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4f);
			velocity = Vector3.Lerp(velocity, targetVelocity, t);
			base.gameObject.transform.rotation = Quaternion.FromToRotation(Vector3.up, velocity + Vector3.up) * rotation;
			yield return null;
		}
		base.triggerAnimationFinished();
		yield break;
	}
}
