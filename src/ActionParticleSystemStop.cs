/*
 * Queued action that stops a particle system, optionally with its children, and skips a null
 * system; the reference is cleared afterwards.
 */
using UnityEngine;

public class ActionParticleSystemStop : IQueuedAction
{
	public ParticleSystem particleSystem;

	public bool withChildren;

	public void trigger()
	{
		if (particleSystem != null)
		{
			particleSystem.Stop(withChildren);
		}
		particleSystem = null;
	}

	public void set(ParticleSystem particleSystem, bool withChildren = false)
	{
		this.particleSystem = particleSystem;
		this.withChildren = withChildren;
	}
}
