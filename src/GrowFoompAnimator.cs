/*
 * Grows the object in two phases: over startDuration it eases from startScale to foompScale, then
 * over foompDuration it goes from foompScale to the scale it had at the start.
 */
using System;
using UnityEngine;

public class GrowFoompAnimator : ObjectAnimator
{
	[NonSerialized]
	public Vector3 startScale = Vector3.zero;

	[NonSerialized]
	public Vector3 foompScale = new Vector3(0f, 1f, 0f);

	[NonSerialized]
	public float startDuration = 0.75f;

	[NonSerialized]
	public float foompDuration = 0.25f;

	protected override System.Collections.IEnumerator animate()
	{
		Vector3 scale = this.startScale;
		Vector3 endScale = base.transform.localScale;
		base.transform.localScale = scale;
		BuildableObject obj = base.gameObject.GetComponent<BuildableObject>();
		if(obj != null)
		{
			obj.spawnSound.play2D(-1);
		}
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 1f / this.startDuration);
			scale = Vector3.Lerp(this.startScale, this.foompScale, Mathfx.Hermite(0f, 1f, t));
			base.transform.localScale = scale;
			yield return null;
		}
		t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 1f / this.foompDuration);
			scale = Mathfx.Berp(this.foompScale, endScale, t);
			base.transform.localScale = scale;
			yield return null;
		}
		triggerAnimationFinished();
		yield break;
	}
}
