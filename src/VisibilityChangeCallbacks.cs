/*
 * Relays Unity's renderer visibility callbacks as a single event: true when the object becomes
 * visible and false when it becomes invisible, raised only if there are listeners.
 */
using UnityEngine;

public class VisibilityChangeCallbacks : MonoBehaviour
{
	public event VisibilityChangeCallbacks.OnVisibilityChangedHandler OnVisibilityChanged;

	private void OnBecameVisible()
	{
		bool hasListeners = this.OnVisibilityChanged != null;
		if (hasListeners)
		{
			this.OnVisibilityChanged(true);
		}
	}

	private void OnBecameInvisible()
	{
		bool hasListeners = this.OnVisibilityChanged != null;
		if (hasListeners)
		{
			this.OnVisibilityChanged(false);
		}
	}

	public delegate void OnVisibilityChangedHandler(bool isVisible);
}
