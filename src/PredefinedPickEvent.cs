/*
 * UnityEvent subclass whose listeners receive a Color.
 */
using UnityEngine;
using UnityEngine.Events;

public class PredefinedPickEvent : UnityEvent<Color>
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
