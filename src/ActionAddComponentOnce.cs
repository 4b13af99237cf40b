/*
 * Queued action that swaps any existing component of type T on a behaviour's GameObject for a
 * fresh one. addOnceTo stores the target and an optional lifetime, and trigger does the work and
 * clears the target.
 */
using System;
using UnityEngine;

public class ActionAddComponentOnce<T> : IQueuedAction where T : Component
{
	public MonoBehaviour monoBehaviour;

	public float destroyTime;

	public void addOnceTo(MonoBehaviour monoBehaviour, float destroyTime = 0f)
	{
		this.monoBehaviour = monoBehaviour;
		this.destroyTime = destroyTime;
	}

	public void trigger()
	{
		Component component = monoBehaviour.gameObject.GetComponent<T>();
		if (component != null)
		{
			UnityEngine.Object.Destroy(component);
		}
		component = monoBehaviour.gameObject.AddComponent<T>();
		// Zero means the new component is never destroyed by this action.
		if (destroyTime != 0f)
		{
			UnityEngine.Object.Destroy(component, destroyTime);
		}
		monoBehaviour = null;
	}
}
