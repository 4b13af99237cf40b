/*
 * Queued action that destroys a Unity object, with no delay when destroyTime is zero and otherwise
 * after that many seconds, then drops the reference.
 */
using System;
using UnityEngine;

public class ActionDestroy : IQueuedAction
{
	public UnityEngine.Object unityObject;

	public float destroyTime;

	public void trigger()
	{
		if (destroyTime != 0f)
		{
			UnityEngine.Object.Destroy(unityObject, destroyTime);
		}
		else
		{
			UnityEngine.Object.Destroy(unityObject);
		}
		unityObject = null;
	}

	public void set(UnityEngine.Object unityObject, float destroyTime = 0f)
	{
		this.unityObject = unityObject;
		this.destroyTime = destroyTime;
	}
}
