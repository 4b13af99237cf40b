/*
 * Lazily created singleton that collects callbacks tied to GameObjects and runs them in order,
 * where a newer registration of an equal delegate replaces a pending one. add takes a pooled
 * entry, queues it and marks any pending entry for that delegate obsolete. tick drains the queue,
 * skips obsolete entries and those whose GameObject is gone, and recycles each entry. The object
 * event manager drives tick every update, runEntriesCoroutine gives a time-sliced drain, and
 * cleanup drops the instance so the next access creates and registers a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExecuteOnceThisFrame : ISynchronizedUpdateEvent, IEventedObject
{
	public delegate void DelayedMethod();

	private class DelegateEqualityComparer : IEqualityComparer<Delegate>
	{
		/// <summary>
		/// Two delegates match when their combined method and target hashes match, so a repeat of
		/// the same method on the same target finds the pending entry.
		/// </summary>
		public bool Equals(Delegate x, Delegate y)
		{
			return GetHashCode(x) == GetHashCode(y);
		}

		public int GetHashCode(Delegate obj)
		{
			// For example, a method hash of 2 and a target hash of 5 give (2 * 397) ^ 5 = 794 ^ 5
			// = 799. A static method has no target, which counts as 0.
			return obj.Method.GetHashCode() * 397 ^ (obj.Target != null ? obj.Target.GetHashCode() : 0);
		}
	}

	private class DelayedExecutionEntry
	{
		public GameObject gameObject;

		public DelayedMethod method;

		/// <summary>
		/// Set when a newer entry for an equal delegate is queued, and again after the entry is
		/// processed; obsolete entries never run.
		/// </summary>
		public bool obsolete;
	}

	private readonly ObjectPool<DelayedExecutionEntry> entryPool = new ObjectPool<DelayedExecutionEntry>(1000);

	private readonly Queue<DelayedExecutionEntry> entries = new Queue<DelayedExecutionEntry>(1000);

	private readonly Dictionary<DelayedMethod, DelayedExecutionEntry> entriesDictionary = new Dictionary<DelayedMethod, DelayedExecutionEntry>(1000, new DelegateEqualityComparer());

	private static ExecuteOnceThisFrame __instance;

	public static ExecuteOnceThisFrame Instance
	{
		get
		{
			if (__instance == null)
			{
				__instance = new ExecuteOnceThisFrame();
				ObjectEventManager.Instance.addObject(__instance);
			}
			return __instance;
		}
	}

	public PooledLinkedListNode<ISynchronizedUpdateEvent> synchronizedUpdateListNode { get; set; }

	public static void cleanup()
	{
		ExecuteOnceThisFrame instance = __instance;
		__instance = null;
		// Unregistering is skipped when there is no game controller or the game is quitting.
		if (!(GameController.Instance == null) && !GameController.Instance.isQuittingGame)
		{
			ObjectEventManager.Instance.removeObject(instance);
		}
	}

	public static void add(GameObject gameObject, DelayedMethod delayedMethod)
	{
		Instance.addInternal(gameObject, delayedMethod);
	}

	private void addInternal(GameObject gameObject, DelayedMethod delayedMethod)
	{
		DelayedExecutionEntry delayedExecutionEntry = entryPool.spawn();
		delayedExecutionEntry.gameObject = gameObject;
		delayedExecutionEntry.method = delayedMethod;
		delayedExecutionEntry.obsolete = false;
		// Only the newest entry per delegate runs: adding A, B, then A again queues three entries
		// and marks the first A obsolete, so B runs and then the second A.
		if (entriesDictionary.TryGetValue(delayedMethod, out var value))
		{
			value.obsolete = true;
		}
		entries.Enqueue(delayedExecutionEntry);
		entriesDictionary[delayedMethod] = delayedExecutionEntry;
	}

	private void tick(float maxFrameTime = -1f)
	{
		float realtimeSinceStartup = Time.realtimeSinceStartup;
		// A negative maxFrameTime means no limit; otherwise the loop checks the real time spent
		// before each entry and leaves the rest queued once the budget is used.
		while (entries.Count > 0 && (maxFrameTime < 0f || Time.realtimeSinceStartup - realtimeSinceStartup < maxFrameTime))
		{
			DelayedExecutionEntry delayedExecutionEntry = entries.Dequeue();
			// Removed before the call, so a callback that re-adds itself gets a fresh entry at the
			// back of the queue, which this loop reaches too unless time runs out.
			entriesDictionary.Remove(delayedExecutionEntry.method);
			if (!delayedExecutionEntry.obsolete && delayedExecutionEntry.gameObject != null)
			{
				delayedExecutionEntry.method();
			}
			// Cleared before recycling so pooled entries keep no GameObject or delegate target
			// alive.
			delayedExecutionEntry.gameObject = null;
			delayedExecutionEntry.method = null;
			delayedExecutionEntry.obsolete = true;
			entryPool.recycle(delayedExecutionEntry);
		}
	}

	public void eventSynchronizedUpdate()
	{
		tick();
	}

	/// <summary>
	/// The default budget is 1/30 s, about 33 ms per frame; the do-while ticks and yields once even
	/// when the queue starts empty.
	/// </summary>
	public IEnumerator runEntriesCoroutine(float maxFrameTime = 1f / 30f)
	{
		do
		{
			tick(maxFrameTime);
			yield return null;
		}
		while (entries.Count > 0);
	}
}
