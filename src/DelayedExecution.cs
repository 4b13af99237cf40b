/*
 * Defers delegates tied to a GameObject and runs them later within a per-frame time budget. add
 * runs a delegate immediately unless the game is loading or a delay is given; otherwise it queues
 * it. Adding the same method on the same target again replaces the pending entry and keeps the
 * longer delay. Update counts delays down in unscaled time, paused while loading. runEntries then
 * collects ready entries into a batch and executes them for up to 1/30 s per call.
 * runEntriesCoroutine repeats this each frame until the batch is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
///   useful to delay performance intensive operations to be spread across multiple frames.
/// </summary>
public class DelayedExecution : MonoBehaviour
{
  public delegate void DelayedMethod();

  private static DelayedExecution __instance;

  private readonly ObjectPool<DelayedExecutionEntry> entryPool;
  private readonly Queue<DelayedExecutionEntry> entries;
  /// <summary>
  /// Latest live entry for each delegate, used to find and replace an earlier pending entry when
  /// the same delegate is added again.
  /// </summary>
  private readonly Dictionary<DelayedMethod, DelayedExecutionEntry> entriesDictionary;
  private Queue<DelayedExecutionEntry> entriesExecuting;

  private class DelayedExecutionEntry
  {
    public GameObject gameObject;
    public DelayedMethod method;
    public float remainingDelayTime;
    public bool obsolete;
    public bool markedForExecution;
  }

  private class DelegateEqualityComparer : IEqualityComparer<Delegate>
  {
    /// <summary>
    /// Two delegates match when their combined method and target hashes are equal, so separate
    /// delegate instances for the same method on the same target are treated as one.
    /// </summary>
    public bool Equals(Delegate x, Delegate y)
    {
      return GetHashCode(x) == GetHashCode(y);
    }

    public int GetHashCode(Delegate obj)
    {
      return obj.Method.GetHashCode() * 397 ^ (obj.Target != null ? obj.Target.GetHashCode() : 0);
    }
  }

  public DelayedExecution()
  {
    entryPool = new ObjectPool<DelayedExecutionEntry>(1000);
    entries = new Queue<DelayedExecutionEntry>(1000);
    entriesDictionary = new Dictionary<DelayedMethod, DelayedExecutionEntry>(1000, new DelegateEqualityComparer());
    entriesExecuting = new Queue<DelayedExecutionEntry>();
  }

  public static DelayedExecution Instance
  {
    get
    {
      if (__instance == null)
      {
        var go = new GameObject("DelayedExecution");
        __instance = go.AddComponent<DelayedExecution>();
      }

      return __instance;
    }
  }

  /// <summary>
  ///   Adds an entry to the queue.
  /// </summary>
  /// <param name="gameObject">Game object to tie to the execution.</param>
  /// <param name="delayedMethod">Delegate to the method that needs to be called.</param>
  public static void add(GameObject gameObject, DelayedMethod delayedMethod, float delayTime = -1f)
  {
    // For example, with no delay while not loading, the method runs synchronously. While loading,
    // the default -1 delay is queued instead and is ready at once.
    if (!GameController.Instance.isLoadingGame && delayTime < 0)
    {
      delayedMethod();
      return;
    }

    Instance.addInternal(gameObject, delayedMethod, delayTime);
  }

  private void addInternal(GameObject gameObject, DelayedMethod delayedMethod, float delayTime)
  {
    var entry = entryPool.spawn();
    entry.gameObject = gameObject;
    entry.method = delayedMethod;
    entry.remainingDelayTime = delayTime;
    entry.obsolete = false;
    entry.markedForExecution = false;

    DelayedExecutionEntry foundEntry;
    if (entriesDictionary.TryGetValue(delayedMethod, out foundEntry))
    {
      // For example, if an old entry has 0.3 s left, a new delay of 1 gives 1 and a new delay of
      // -1 keeps 0.3. The old entry is only flagged obsolete and stays queued until recycled.
      entry.remainingDelayTime = Mathf.Max(foundEntry.remainingDelayTime, delayTime);
      foundEntry.obsolete = true;
    }

    entries.Enqueue(entry);
    entriesDictionary[delayedMethod] = entry;
  }

  private void runEntries(float maxFrameTime = 1 / 30f)
  {
    var startTime = Time.realtimeSinceStartup;

    // A new batch is collected only after the previous one has fully run.
    if (entriesExecuting.Count == 0)
    {
      foreach (DelayedExecutionEntry entry in entries)
      {
        if (entry.remainingDelayTime <= 0f && !entry.obsolete && !entry.markedForExecution)
        {
          entriesExecuting.Enqueue(entry);
          entry.markedForExecution = true;
          // Once picked for a batch, the entry leaves the dictionary, so a later add of the same
          // delegate creates a fresh entry.
          entriesDictionary.Remove(entry.method);
        }
      }

      // Only obsolete entries at the front are recycled; executed entries become obsolete at the
      // end of the run and leave once they reach the front.
      while (entries.Count > 0 && entries.Peek().obsolete)
      {
        entryPool.recycle(entries.Dequeue());
      }
    }

    // The budget is checked before each call, so at least one entry runs per call and a slow
    // method can exceed the budget.
    while (entriesExecuting.Count > 0 && Time.realtimeSinceStartup - startTime < maxFrameTime)
    {
      var entry = entriesExecuting.Dequeue();

      // If the tied game object has been destroyed, the method is skipped but the entry is still
      // retired. Exceptions are logged, so one failing method doesn't stop the batch.
      if (entry.gameObject != null)
      {
        try
        {
          entry.method();
        }
        catch (Exception e)
        {
          Debug.LogException(e);
        }
      }

      entry.gameObject = null;
      entry.method = null;
      entry.obsolete = true;
    }
  }

  public IEnumerator runEntriesCoroutine(float maxFrameTime = 1 / 30f)
  {
    do
    {
      runEntries(maxFrameTime);
      yield return null;
    } while (entriesExecuting.Count > 0);
  }

  private void Update()
  {
    if (GameController.Instance.isLoadingGame)
    {
      /// Don't run while game is loading.
      return;
    }

    // Every queued entry is decremented, obsolete ones included; since this is skipped while
    // loading, delays do not elapse during loading.
    foreach (DelayedExecutionEntry entry in entries)
    {
      entry.remainingDelayTime -= Time.unscaledDeltaTime;
    }

    runEntries();
  }

  private void OnDestroy()
  {
    __instance = null;
  }
}
