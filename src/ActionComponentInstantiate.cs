/*
 * Queued action that clones a component's GameObject, optionally moves and rotates the clone, and
 * optionally schedules the clone for destruction. set chooses the source and lifetime, and the
 * optional setPosition and setRotation each raise a flag that trigger reads.
 */
using System;
using UnityEngine;

public class ActionComponentInstantiate : IQueuedAction
{
	public Component component;

	/// <summary>
	/// Set only by setPosition; without it the clone keeps the source's position, as Instantiate
	/// leaves it.
	/// </summary>
	private bool hasPosition;

	public Vector3 position;

	private bool hasRotation;

	public Quaternion rotation;

	public float destroyTime;

	public void trigger()
	{
		Component component = UnityEngine.Object.Instantiate(this.component);
		if (hasPosition)
		{
			component.transform.position = position;
		}
		if (hasRotation)
		{
			component.transform.rotation = rotation;
		}
		// This destroys the cloned GameObject along with the component.
		if (destroyTime != 0f)
		{
			UnityEngine.Object.Destroy(component.gameObject, destroyTime);
		}
		// The flags are reset so a later use that skips setPosition or setRotation does not
		// reapply stale values.
		hasPosition = false;
		hasRotation = false;
		this.component = null;
	}

	public void set(Component component, float destroyTime = 0f)
	{
		this.component = component;
		this.destroyTime = destroyTime;
	}

	public void setPosition(Vector3 position)
	{
		this.position = position;
		hasPosition = true;
	}

	public void setRotation(Quaternion rotation)
	{
		this.rotation = rotation;
		hasRotation = true;
	}
}
