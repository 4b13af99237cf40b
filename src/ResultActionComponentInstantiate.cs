/*
 * Queued action with a result that clones a component, applies an optional world position and
 * rotation, and exposes the clone and its transform once hasResult is set. set picks the source,
 * setPosition and setRotation are optional, and trigger creates the instance. stop queues the
 * clone's GameObject for destruction and returns this action through ExecuteOnMainThread, so the
 * caller must not use it afterwards.
 */
using System;
using UnityEngine;

public class ResultActionComponentInstantiate<T> : QueuedActionWithResult where T : Component
{
	public T component;

	private bool hasPosition;

	public Vector3 position;

	private bool hasRotation;

	public Quaternion rotation;

	public T componentInstance;

	public Transform componentInstanceTransform;

	private GameObject componentInstanceGameObject;

	public override void trigger()
	{
		componentInstance = UnityEngine.Object.Instantiate(component);
		if (hasPosition)
		{
			componentInstance.transform.position = position;
		}
		if (hasRotation)
		{
			componentInstance.transform.rotation = rotation;
		}
		componentInstanceTransform = componentInstance.transform;
		// Cached so stop can destroy the whole clone, not just the component, after
		// componentInstance is cleared.
		componentInstanceGameObject = componentInstance.gameObject;
		hasResult = true;
		hasPosition = false;
		hasRotation = false;
		component = null;
	}

	public void stop(float destroyTime = 0f)
	{
		// Destruction goes through a queued ActionDestroy rather than happening here; a zero
		// destroyTime means no delay.
		ExecuteOnMainThread.add<ActionDestroy>().set(componentInstanceGameObject, destroyTime);
		componentInstance = null;
		componentInstanceGameObject = null;
		ExecuteOnMainThread.returnActionInstance(this);
	}

	public void set(T component)
	{
		this.component = component;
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
