/*
 * Logs when Unity reports this object's renderer becoming visible or invisible.
 */
using UnityEngine;

public class VisibilityOutput : MonoBehaviour
{
	void OnBecameVisible()
	{
		Debug.Log("visible");
	}
	
	void OnBecameInvisible()
	{
		Debug.Log("*IN*visible");
	}
}
