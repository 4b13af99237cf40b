using System.Collections.Generic;
using UnityEngine;

/// <summary>
///   This singleton runs queued ghost preview updates spread across frames, in the order they were requested. Each
///   update is run with the position and rotation its transform had when the update was requested; afterwards the
///   actual position and rotation are restored.
/// </summary>
public class DelayedGhostPreviewUpdate : MonoBehaviour
{
  private static DelayedGhostPreviewUpdate __instance;

  /// Cheap hack: Using a list together with an hash table gives us together efficiency and a stable order of entries.
  /// This is important, because the order of the added entries needs to be preserved.
  private List<DelayedGhostPreviewUpdateEntry> delayedMethods = new List<DelayedGhostPreviewUpdateEntry>();

  /// <summary>
  /// Maps each method to its index in delayedMethods. Every insert and removal must keep these
  /// indices in step. Keys use default delegate equality, i.e. same method and same target.
  /// </summary>
  private Dictionary<DelayedMethod, int> delayedMethodsHash = new Dictionary<DelayedMethod, int>();

  public delegate void DelayedMethod();

  public static DelayedGhostPreviewUpdate Instance
  {
    get
    {
      if (__instance == null)
      {
        var go = new GameObject("DelayedGhostPreviewUpdate");
        __instance = go.AddComponent<DelayedGhostPreviewUpdate>();
      }

      return __instance;
    }
  }

  public static void add(Transform transform, DelayedMethod delayedMethod)
  {
    Instance.addInternal(transform, delayedMethod);
  }

  private void addInternal(Transform transform, DelayedMethod delayedMethod)
  {
    DelayedGhostPreviewUpdateEntry delayedMethodEntry;

    /// If the entry is a new entry, add it at the end of the list and insert it into the hash table.
    if (!delayedMethodsHash.ContainsKey(delayedMethod))
    {
      delayedMethodEntry = new DelayedGhostPreviewUpdateEntry();
      delayedMethodEntry.transform = transform;
      delayedMethodEntry.method = delayedMethod;

      delayedMethods.Add(delayedMethodEntry);
      delayedMethodsHash.Add(delayedMethod, delayedMethods.Count - 1);
    }
    /// If the entry already exists, move it to the end of the list. This preserves the order.
    else
    {
      // Moving the entry to the end shifts all later entries down one place, so their stored
      // indices are decremented. This is linear in the list length.
      var index = delayedMethodsHash[delayedMethod];
      delayedMethodEntry = delayedMethods[index];

      delayedMethods.RemoveAt(index);
      for (var i = index; i < delayedMethods.Count; i++)
      {
        delayedMethodsHash[delayedMethods[i].method] = i;
      }

      delayedMethods.Add(delayedMethodEntry);
      delayedMethodsHash[delayedMethod] = delayedMethods.Count - 1;
    }

    // The pose snapshot is refreshed on every add, so the update runs with the most recently
    // requested pose.
    delayedMethodEntry.position = transform.position;
    delayedMethodEntry.rotation = transform.rotation;
  }

  private void Update()
  {
    var startTime = Time.realtimeSinceStartup;

    /// One slow frame is just a lag-spike. Multiple slow frames is a freeze.
    /// By using a time interval instead of just executing one batch per frame, we keep up with the entry creation rate.
    while (!GameController.Instance.isLoadingGame && delayedMethods.Count > 0 &&
           Time.realtimeSinceStartup - startTime < 0.005f)
    {
      /// Get the oldest entry and remove it by shifting all remaining entries in the list by one.
      /// Remove the entry from the hash table.
      var delayedMethodEntry = delayedMethods[0];
      delayedMethods.RemoveAt(0);
      delayedMethodsHash.Remove(delayedMethodEntry.method);
      // Removing the first entry shifts every remaining index down by one.
      foreach (DelayedGhostPreviewUpdateEntry entry in delayedMethods)
      {
        delayedMethodsHash[entry.method] = delayedMethodsHash[entry.method] - 1;
      }

      // If the transform has been destroyed, the entry is dropped without running.
      if (delayedMethodEntry.transform != null)
      {
        /// Remember the actual position and rotation.
        var originalPosition = delayedMethodEntry.transform.position;
        var originalRotation = delayedMethodEntry.transform.rotation;

        /// Set the position and rotation at the time the entry was created.
        delayedMethodEntry.transform.position = delayedMethodEntry.position;
        delayedMethodEntry.transform.rotation = delayedMethodEntry.rotation;

        /// Run the method, which will now use the correct position and rotation.
        delayedMethodEntry.method();

        /// Restore the actual position and rotation.
        delayedMethodEntry.transform.position = originalPosition;
        delayedMethodEntry.transform.rotation = originalRotation;
      }
    }
  }

  private void OnDestroy()
  {
    __instance = null;
  }

  private class DelayedGhostPreviewUpdateEntry
  {
    public Transform transform;
    public Vector3 position;
    public Quaternion rotation;
    public DelayedMethod method;
  }
}
