/*
 * Base for one-shot animations: Start runs the subclass coroutine, which must end by calling
 * triggerAnimationFinished.
 */
using System;
using UnityEngine;

public abstract class ObjectAnimator : MonoBehaviour
{
	public delegate void OnAnimationFinishedHandler();

	public event OnAnimationFinishedHandler OnAnimationFinished;

	private void Start()
	{
		StartCoroutine(animate());
	}

	protected abstract System.Collections.IEnumerator animate();

	protected void triggerAnimationFinished()
	{
		if (this.OnAnimationFinished != null)
		{
			this.OnAnimationFinished();
		}
		// Removes only this component, leaving the animated object in place.
		UnityEngine.Object.Destroy(this);
	}
}
