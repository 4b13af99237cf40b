using System;
using UnityEngine;

/// <summary>
/// Queued action with a result that clones a component under a parent, places it by local position
/// and rotation, and exposes the clone and its transform once hasResult is set. trigger creates the
/// instance and clears the source and parent. stop queues the clone's GameObject for destruction
/// and returns this action through ExecuteOnMainThread, after which it must not be used.
/// </summary>
public class ResultActionComponentInstantiateLocal<T> : QueuedActionWithResult where T : Component
{
	public T component;

	public Transform parent;

	public Vector3 localPosition;

	public Quaternion localRotation;

	public T componentInstance;

	public Transform componentInstanceTransform;

	private GameObject componentInstanceGameObject;

	public override void trigger()
	{
		componentInstance = UnityEngine.Object.Instantiate(component, parent);
		// Applied after instantiation so the values are relative to the parent; with a null parent
		// they equal world values.
		componentInstance.transform.localPosition = localPosition;
		componentInstance.transform.localRotation = localRotation;
		componentInstanceTransform = componentInstance.transform;
		// Cached so stop can destroy the whole clone after componentInstance is cleared.
		componentInstanceGameObject = componentInstance.gameObject;
		hasResult = true;
		component = null;
		parent = null;
	}

	public void stop(float destroyTime = 0f)
	{
		ExecuteOnMainThread.add<ActionDestroy>().set(componentInstanceGameObject, destroyTime);
		componentInstance = null;
		componentInstanceGameObject = null;
		ExecuteOnMainThread.returnActionInstance(this);
	}

	/// <summary>
	/// Shorthand that puts the clone at the parent's origin with identity rotation.
	/// </summary>
	public void set(T component, Transform parent)
	{
		set(component, parent, Vector3.zero, Quaternion.identity);
	}

	public void set(T component, Transform parent, Vector3 localPosition, Quaternion localRotation)
	{
		this.component = component;
		this.parent = parent;
		this.localPosition = localPosition;
		this.localRotation = localRotation;
	}
}
