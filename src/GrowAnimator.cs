/*
 * Scales the object from startScale up to the scale it had when the animation began, over duration
 * seconds, playing the spawn sound at the start.
 */
using System;
using UnityEngine;

public class GrowAnimator : ObjectAnimator
{
	[NonSerialized]
	public Vector3 startScale = Vector3.zero;

	[NonSerialized]
	public float duration = 1f;

	protected override System.Collections.IEnumerator animate()
	{
		Vector3 scale = this.startScale;
		// Read before the overwrite below, since this is the final size.
		Vector3 targetScale = base.transform.localScale;
		base.transform.localScale = scale;
		BuildableObject obj = base.gameObject.GetComponent<BuildableObject>();
		if(obj != null)
		{
			obj.spawnSound.play2D(-1);
		}
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 1f / this.duration);
			scale = Mathfx.Berp(this.startScale, targetScale, t);
			base.transform.localScale = scale;
			yield return null;
		}
		triggerAnimationFinished();
		yield break;
	}
}
