/*
 * Queued action that destroys the component of type T on a behaviour's GameObject if one exists.
 * removeFrom must set the behaviour before trigger runs.
 */
using System;
using UnityEngine;

public class ActionRemoveComponent<T> : IQueuedAction where T : Component
{
	public MonoBehaviour monoBehaviour;

	public void removeFrom(MonoBehaviour monoBehaviour)
	{
		this.monoBehaviour = monoBehaviour;
	}

	public void trigger()
	{
		Component component = monoBehaviour.gameObject.GetComponent<T>();
		if (component != null)
		{
			UnityEngine.Object.Destroy(component);
		}
		monoBehaviour = null;
	}
}
