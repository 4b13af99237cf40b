using System.Collections;
using UnityEngine;

/// <summary>
/// Coroutine helpers that keep running while the game is paused (time scale 0).
/// </summary>
public static class CoroutineUtility
{
	/// <summary>
	/// Waits the given number of real seconds, ignoring the time scale.
	/// </summary>
	public static IEnumerator WaitForSecondsUnscaled(float seconds)
	{
		float endTime = Time.realtimeSinceStartup + seconds;
		while (Time.realtimeSinceStartup < endTime)
		{
			yield return null;
		}
	}
}
