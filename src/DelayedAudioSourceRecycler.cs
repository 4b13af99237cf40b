/*
 * A singleton created on first access parents an audio source under itself and recycles it after a
 * delay in scaled time, with one coroutine per request. Destroying its host clears the instance,
 * so the next access creates a new one.
 */
using System.Collections;
using UnityEngine;

public class DelayedAudioSourceRecycler : MonoBehaviour
{
  private static DelayedAudioSourceRecycler __instance;

  public static DelayedAudioSourceRecycler Instance
  {
    get
    {
      if (__instance == null)
      {
        var go = new GameObject("DelayedAudioSourceRecycler");
        __instance = go.AddComponent<DelayedAudioSourceRecycler>();
      }

      return __instance;
    }
  }

  private void OnDestroy()
  {
    __instance = null;
  }

  public void delayedRecycle(AudioSource audioSource, float delay)
  {
    audioSource.transform.parent = transform;
    StartCoroutine(recycler(audioSource, delay));
  }

  private IEnumerator recycler(AudioSource audioSource, float delay)
  {
    yield return new WaitForSeconds(delay);

    audioSource.Recycle();
  }
}
