/*
 * Queued action that clones a GameObject, applies an optional world position and rotation, and can
 * destroy the clone after destroyTime seconds. set picks the source and lifetime; setPosition and
 * setRotation each raise a flag that trigger applies once and then resets, along with the source
 * reference.
 */
using System;
using UnityEngine;

public class ActionGameObjectInstantiate : IQueuedAction
{
	public GameObject gameObject;

	private bool hasPosition;

	public Vector3 position;

	private bool hasRotation;

	public Quaternion rotation;

	public float destroyTime;

	public void trigger()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(this.gameObject);
		if (hasPosition)
		{
			gameObject.transform.position = position;
		}
		if (hasRotation)
		{
			gameObject.transform.rotation = rotation;
		}
		// Zero means the clone lives until something else destroys it.
		if (destroyTime != 0f)
		{
			UnityEngine.Object.Destroy(gameObject, destroyTime);
		}
		hasPosition = false;
		hasRotation = false;
		this.gameObject = null;
	}

	public void set(GameObject gameObject, float destroyTime = 0f)
	{
		this.gameObject = gameObject;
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
