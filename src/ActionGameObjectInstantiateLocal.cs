/*
 * Queued action that clones a GameObject under a parent transform, places it by local position and
 * rotation, and can destroy it after destroyTime seconds. trigger clears the source and parent
 * afterwards.
 */
using System;
using UnityEngine;

public class ActionGameObjectInstantiateLocal : IQueuedAction
{
	public GameObject gameObject;

	public Transform parent;

	public Vector3 localPosition;

	public Quaternion localRotation;

	public float destroyTime;

	public void trigger()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(this.gameObject, parent);
		// Set after instantiation so the values are relative to the parent; with a null parent,
		// local and world space coincide.
		gameObject.transform.localPosition = localPosition;
		gameObject.transform.localRotation = localRotation;
		if (destroyTime != 0f)
		{
			UnityEngine.Object.Destroy(gameObject, destroyTime);
		}
		this.gameObject = null;
		parent = null;
	}

	/// <summary>
	/// Shorthand that puts the clone at the parent's origin with no extra rotation.
	/// </summary>
	public void set(GameObject gameObject, Transform parent, float destroyTime = 0f)
	{
		set(gameObject, parent, Vector3.zero, Quaternion.identity, destroyTime);
	}

	public void set(GameObject gameObject, Transform parent, Vector3 localPosition, Quaternion localRotation, float destroyTime = 0f)
	{
		this.gameObject = gameObject;
		this.parent = parent;
		this.localPosition = localPosition;
		this.localRotation = localRotation;
		this.destroyTime = destroyTime;
	}
}
