/*
 * Collapses width and depth to zero, waits delay real seconds, spawns plop particles at bottom,
 * then eases width and depth back over 0.3 seconds before snapping to the original scale.
 */
using System.Collections;
using UnityEngine;

public class SupportScaleAnimator : ObjectAnimator
{
	protected override IEnumerator animate()
	{
		Vector3 scale = base.transform.localScale;
		Vector3 targetScale = scale;
		scale.x = 0f;
		scale.z = 0f;
		base.transform.localScale = scale;
		if (this.delay != 0f)
		{
			yield return new WaitForSecondsRealtime(this.delay);
		}
		if (this.plopParticlesGO != null)
		{
			GameObject plopParticles = Object.Instantiate<GameObject>(this.plopParticlesGO);
			plopParticles.transform.position = this.bottom;
		}
		float time = 0f;
		float duration = 0.3f;
		while (time < duration)
		{
			// Eases from 0 to 1 rather than to the original width, so the snap after the loop sets
			// the real size.
			float easedScale = (float)Mathfx.BackEaseOut((double)time, 0.0, 1.0, (double)duration);
			scale.x = easedScale;
			scale.z = easedScale;
			base.transform.localScale = scale;
			time = Mathf.Clamp01(time + Time.unscaledDeltaTime);
			yield return null;
		}
		base.transform.localScale = targetScale;
		base.triggerAnimationFinished();
		yield break;
	}

	public GameObject plopParticlesGO;
	public Vector3 bottom;
	public float delay;
}
