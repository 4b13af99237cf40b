/*
 * Queued action that sets a transform's world position; set must supply a non-null transform
 * before trigger.
 */
using UnityEngine;

public class ActionTransformSetPosition : IQueuedAction
{
	public Transform transform;

	public Vector3 position;

	public void trigger()
	{
		transform.position = position;
		transform = null;
	}

	public void set(Transform transform, Vector3 position)
	{
		this.transform = transform;
		this.position = position;
	}
}
