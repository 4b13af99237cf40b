/*
 * Lifts the object by offsetY, eases it back down, snaps it to its original height, then plays the
 * spawn sound and reports completion.
 */
using System;
using UnityEngine;

public class DropAnimator : ObjectAnimator
{
	[NonSerialized]
	public float offsetY = 0.2f;

	protected override System.Collections.IEnumerator animate()
	{
		Vector3 pos = base.gameObject.transform.position;
		float targetY = base.gameObject.transform.position.y;
		pos.y += this.offsetY;
		while (pos.y > targetY + 0.01f)
		{
			// At 60 fps the factor is about 0.5, halving the 0.2 gap each frame until it is under
			// 0.01.
			pos.y = Mathf.Lerp(pos.y, targetY, Time.unscaledDeltaTime * 30f);
			base.gameObject.transform.position = pos;
			yield return null;
		}
		pos.y = targetY;
		base.gameObject.transform.position = pos;
		BuildableObject obj = base.gameObject.GetComponent<BuildableObject>();
		if(obj != null)
		{
			obj.spawnSound.play2D(-1);
		}
		triggerAnimationFinished();
		yield break;
	}
}
