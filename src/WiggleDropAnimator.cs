/*
 * Drops the object from 0.3 above its place with bouncing, tilting it by a smoothed ghostVelocity
 * that flips and shrinks on each bounce, then snaps position and rotation back.
 */
using System.Collections;
using UnityEngine;

public class WiggleDropAnimator : ObjectAnimator
{
	protected override IEnumerator animate()
	{
		Vector3 endPos = base.transform.position;
		Quaternion startRotation = base.transform.rotation;
		base.gameObject.GetComponent<BuildableObject>().spawnSound.play2D(-1f);
		Vector3 pos = endPos;
		pos.y += 0.3f;
		float velocity = 0f;
		Vector3 currentGhostVelocity = this.ghostVelocity;
		bool spawnedParticles = false;
		while (pos.y - endPos.y > 0.05f || Mathf.Abs(velocity) > 0.5f || this.ghostVelocity.sqrMagnitude > 0.010000001f)
		{
			velocity -= 0.8f;
			// Velocity is changed per frame, not per second; repeated, it tends toward -7.2.
			velocity *= 0.9f;
			pos.y += velocity * Time.unscaledDeltaTime;
			if (pos.y < endPos.y)
			{
				pos.y = endPos.y;
				velocity *= -0.65f;
				// Each bounce scales the tilt by 0.3, so a magnitude of 1 falls to 0.09 after two
				// bounces, below the 0.1 the loop condition needs.
				this.ghostVelocity *= -0.3f;
				if (!spawnedParticles && this.plopParticlesGO != null)
				{
					GameObject gameObject = Object.Instantiate<GameObject>(this.plopParticlesGO);
					gameObject.transform.position = endPos;
					spawnedParticles = true;
				}
			}
			base.transform.position = pos;
			currentGhostVelocity = Vector3.Lerp(currentGhostVelocity, this.ghostVelocity, Time.unscaledDeltaTime * 30f);
			base.transform.rotation = Quaternion.FromToRotation(Vector3.up, currentGhostVelocity + Vector3.up) * startRotation;
			yield return null;
		}
		base.transform.position = endPos;
		base.transform.rotation = startRotation;
		base.triggerAnimationFinished();
		yield break;
	}

	public GameObject plopParticlesGO;
	public Vector3 ghostVelocity;
}
