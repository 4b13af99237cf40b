/*
 * Moves the object from 0.2 units behind its position along its forward axis back into place over
 * about 0.2 seconds, then plays the spawn sound and reports completion.
 */
using System;
using UnityEngine;

public class DropForwardAnimator : ObjectAnimator
{
	[NonSerialized]
	public float direction = 1f;

	protected override System.Collections.IEnumerator animate()
	{
		Vector3 start = base.gameObject.transform.position;
		Vector3 target = base.gameObject.transform.position;
		// A negative direction starts the object in front of its place instead.
		start -= base.gameObject.transform.forward * 0.2f * this.direction;
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);
			base.gameObject.transform.position = Vector3.Lerp(start, target, Mathfx.Sinerp(0f, 1f, t));
			yield return null;
		}
		BuildableObject obj = base.gameObject.GetComponent<BuildableObject>();
		if(obj != null)
		{
			obj.spawnSound.play2D(-1);
		}
		triggerAnimationFinished();
		yield break;
	}
}
