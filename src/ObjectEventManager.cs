using System;
using System.Collections;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

/// <summary>
///     This class will trigger the start, update, fixedupdate and lateupdate counterparts for the given list of
///     IStart, IUpdate, IFixedUpdate, ILateUpdate names.
///     It's more efficient to use this for updates and fixedupdates than using all monobehaviours so we can guarantee the
///     order and utilize a pooled linkedlist.
/// </summary>
public class ObjectEventManager : MonoBehaviour
{
	/// <summary>
	/// Lazily created singleton. Accessing Instance after cleanup() builds a fresh GameObject, so
	/// use Exists to check without creating one.
	/// </summary>
	private static ObjectEventManager __instance;

	public static ObjectEventManager Instance
	{
		get
		{
			if (__instance == null)
			{
				var go = new GameObject("ObjectEventManager");
				__instance = go.AddComponent<ObjectEventManager>();
			}

			return __instance;
		}
	}

	public static bool Exists
	{
		get { return __instance != null; }
	}

	/// <summary>
	/// Clears updateObjects first so no update or fixed tick runs on the instance during the frame
	/// before Unity actually destroys its GameObject.
	/// </summary>
	public static void cleanup()
	{
		if (__instance != null)
		{
			__instance.updateObjects = false;
			if (__instance.gameObject != null)
				Destroy(__instance.gameObject);
			__instance = null;
		}
	}

	private readonly Queue<IStartEvent> startQueue = new Queue<IStartEvent>();
	private readonly Queue<IFixedStartEvent> fixedStartQueue = new Queue<IFixedStartEvent>();
	private readonly Queue<IFixedLateStartEvent> fixedLateStartQueue = new Queue<IFixedLateStartEvent>();

	private readonly PooledLinkedList<IUpdateEvent> updateList;
	private readonly PooledLinkedList<ISynchronizedUpdateEvent> synchronizedUpdateList;
	private readonly PooledLinkedList<ILateUpdateEvent> lateUpdateList;
	private readonly PooledLinkedList<IFixedUpdateEvent> fixedUpdateList;
	private readonly List<IEventedObject> removeFromFixedUpdateList = new List<IEventedObject>(500);

	private readonly List<FixedCoroutine> fixedCoroutines = new List<FixedCoroutine>();
	private readonly HashSet<FixedCoroutine> removedFixedCoroutines = new HashSet<FixedCoroutine>();

	public bool autoStart { get; private set; }
	public bool updateObjects { get; set; }

	public bool fixedUpdatesEnabled { get; set; } = true;
	public bool updatesEnabled { get; set; } = true;

	/// <summary>
	///     This value is incremented each fixed update tick, but stops when the game is paused
	///     and is then increased according to time passed each update tick based on Time.unscaledDeltaTime.
	/// </summary>
	public int fixedUpdateCount { get; private set; }

	/// <summary>
	///     How much time has passed while the game is paused to make up for missed ticks.
	/// </summary>
	private float accumulatedPausedTickTime;

	public int objectsInStartQueue => startQueue.Count;

	/// <summary>
	/// Each list gets its own node pool, so nodes freed by one list are only reused by that same
	/// list.
	/// </summary>
	public ObjectEventManager()
	{
		updateList = new PooledLinkedList<IUpdateEvent>(new ObjectPool<PooledLinkedListNode<IUpdateEvent>>());
		synchronizedUpdateList =
			new PooledLinkedList<ISynchronizedUpdateEvent>(new ObjectPool<PooledLinkedListNode<ISynchronizedUpdateEvent>>());
		lateUpdateList = new PooledLinkedList<ILateUpdateEvent>(new ObjectPool<PooledLinkedListNode<ILateUpdateEvent>>());
		var pool = new ObjectPool<PooledLinkedListNode<IFixedUpdateEvent>>();
		fixedUpdateList = new PooledLinkedList<IFixedUpdateEvent>(pool);
	}

	public static void add(IEventedObject eventedObject)
	{
		Instance.addObject(eventedObject);
	}

	public static void remove(IEventedObject eventedObject)
	{
		Instance.removeObject(eventedObject);
	}

	public static void enable(IEventedObject eventedObject)
	{
		Instance.enableObject(eventedObject);
	}

	public static void disable(IEventedObject eventedObject)
	{
		Instance.disableObject(eventedObject);
	}

	/// <summary>
	/// Registers the object in every list matching the interfaces it implements. If any list
	/// already holds a node for it that is not pending removal, the method returns early, so a
	/// second add never enqueues a second start event.
	/// </summary>
	public void addObject(IEventedObject eventedObject)
	{
		var startEvent = eventedObject as IStartEvent;
		var updateEvent = eventedObject as IUpdateEvent;
		var synchronizedUpdateEvent = eventedObject as ISynchronizedUpdateEvent;
		var lateUpdateEvent = eventedObject as ILateUpdateEvent;
		var fixedUpdateEvent = eventedObject as IFixedUpdateEvent;
		var fixedStartEvent = eventedObject as IFixedStartEvent;
		var fixedLateStartEvent = eventedObject as IFixedLateStartEvent;

		// only add objects once!
		if (!IsNull(updateEvent))
		{
			// An existing node means the object is already registered. Returning here also skips
			// the start queues, so start hooks run only once.
			if (updateEvent.updateListNode != null) return;
			updateEvent.updateListNode = updateList.add(updateEvent);
		}

		if (!IsNull(synchronizedUpdateEvent))
		{
			if (synchronizedUpdateEvent.synchronizedUpdateListNode != null) return;
			synchronizedUpdateEvent.synchronizedUpdateListNode = synchronizedUpdateList.add(synchronizedUpdateEvent);
		}

		if (!IsNull(lateUpdateEvent))
		{
			if (lateUpdateEvent.lateUpdateListNode != null) return;
			lateUpdateEvent.lateUpdateListNode = lateUpdateList.add(lateUpdateEvent);
		}

		if (!IsNull(fixedUpdateEvent))
		{
			if (fixedUpdateEvent.fixedUpdateListNode != null)
			{
				if (removeFromFixedUpdateList.RemoveAll(x => ReferenceEquals(x, fixedUpdateEvent)) == 0) return;
				fixedUpdateEvent.fixedUpdateListNode.disabled = false;
			}
			else
				fixedUpdateEvent.fixedUpdateListNode = fixedUpdateList.add(fixedUpdateEvent);
		}

		if (!IsNull(startEvent))
			startQueue.Enqueue(startEvent);

		if (!IsNull(fixedStartEvent))
			fixedStartQueue.Enqueue(fixedStartEvent);

		if (!IsNull(fixedLateStartEvent))
			fixedLateStartQueue.Enqueue(fixedLateStartEvent);
	}

	/// <summary>
	/// Update, synchronized and late update nodes are removed at once. Fixed update nodes are only
	/// disabled and queued, because removal may be called from inside a fixed update loop.
	/// </summary>
	public void removeObject(IEventedObject eventedObject)
	{
		var updateEvent = eventedObject as IUpdateEvent;
		var synchronizedUpdateEvent = eventedObject as ISynchronizedUpdateEvent;
		var lateUpdateEvent = eventedObject as ILateUpdateEvent;
		var fixedUpdateEvent = eventedObject as IFixedUpdateEvent;

		if (!IsNull(updateEvent) && updateEvent.updateListNode != null)
		{
			updateList.remove(updateEvent.updateListNode);
			updateEvent.updateListNode = null;
		}

		if (!IsNull(synchronizedUpdateEvent) && synchronizedUpdateEvent.synchronizedUpdateListNode != null)
		{
			synchronizedUpdateList.remove(synchronizedUpdateEvent.synchronizedUpdateListNode);
			synchronizedUpdateEvent.synchronizedUpdateListNode = null;
		}

		if (!IsNull(lateUpdateEvent) && lateUpdateEvent.lateUpdateListNode != null)
		{
			lateUpdateList.remove(lateUpdateEvent.lateUpdateListNode);
			lateUpdateEvent.lateUpdateListNode = null;
		}

		if (!IsNull(fixedUpdateEvent) && fixedUpdateEvent.fixedUpdateListNode != null)
		{
			// marking as disabled makes triggerFixedUpdatesAndCoroutines() skip the node until it is removed
			fixedUpdateEvent.fixedUpdateListNode.disabled = true;
			// we cannot remove elements from a list while we iterate - only when it's finished
			removeFromFixedUpdateList.Add(fixedUpdateEvent);
		}
	}

	/// <summary>
	/// Only re-enables nodes that exist and are disabled. Checks run in list order and the first
	/// list whose node fails them returns early, so later lists are not touched.
	/// </summary>
	public void enableObject(IEventedObject eventedObject)
	{
		var updateEvent = eventedObject as IUpdateEvent;
		var synchronizedUpdateEvent = eventedObject as ISynchronizedUpdateEvent;
		var lateUpdateEvent = eventedObject as ILateUpdateEvent;
		var fixedUpdateEvent = eventedObject as IFixedUpdateEvent;

		if (!IsNull(updateEvent))
		{
			if (updateEvent.updateListNode == null || !updateEvent.updateListNode.disabled) return;
			updateEvent.updateListNode.disabled = false;
		}

		if (!IsNull(synchronizedUpdateEvent))
		{
			if (synchronizedUpdateEvent.synchronizedUpdateListNode == null ||
			    !synchronizedUpdateEvent.synchronizedUpdateListNode.disabled)
				return;
			synchronizedUpdateEvent.synchronizedUpdateListNode.disabled = false;
		}

		if (!IsNull(lateUpdateEvent))
		{
			if (lateUpdateEvent.lateUpdateListNode == null || !lateUpdateEvent.lateUpdateListNode.disabled) return;
			lateUpdateEvent.lateUpdateListNode.disabled = false;
		}

		if (!IsNull(fixedUpdateEvent))
		{
			if (fixedUpdateEvent.fixedUpdateListNode == null || !fixedUpdateEvent.fixedUpdateListNode.disabled) return;
			fixedUpdateEvent.fixedUpdateListNode.disabled = false;
		}
	}

	/// <summary>
	/// Mirrors enableObject. An already-disabled or missing node in an earlier list stops the
	/// method before the later lists are disabled.
	/// </summary>
	public void disableObject(IEventedObject eventedObject)
	{
		var updateEvent = eventedObject as IUpdateEvent;
		var synchronizedUpdateEvent = eventedObject as ISynchronizedUpdateEvent;
		var lateUpdateEvent = eventedObject as ILateUpdateEvent;
		var fixedUpdateEvent = eventedObject as IFixedUpdateEvent;

		if (!IsNull(updateEvent))
		{
			if (updateEvent.updateListNode == null || updateEvent.updateListNode.disabled) return;
			updateEvent.updateListNode.disabled = true;
		}

		if (!IsNull(synchronizedUpdateEvent))
		{
			if (synchronizedUpdateEvent.synchronizedUpdateListNode == null ||
			    synchronizedUpdateEvent.synchronizedUpdateListNode.disabled)
				return;
			synchronizedUpdateEvent.synchronizedUpdateListNode.disabled = true;
		}

		if (!IsNull(lateUpdateEvent))
		{
			if (lateUpdateEvent.lateUpdateListNode == null || lateUpdateEvent.lateUpdateListNode.disabled) return;
			lateUpdateEvent.lateUpdateListNode.disabled = true;
		}

		if (!IsNull(fixedUpdateEvent))
		{
			if (fixedUpdateEvent.fixedUpdateListNode == null || fixedUpdateEvent.fixedUpdateListNode.disabled) return;
			fixedUpdateEvent.fixedUpdateListNode.disabled = true;
		}
	}

	public void enableStart()
	{
		autoStart = true;
		runStarts();
	}

	/// <summary>
	/// Runs one start per frame to spread the load. autoStart stays false until the queue is
	/// drained, so Update and runStarts do not also consume it meanwhile.
	/// </summary>
	public IEnumerator enableStartAsync()
	{
		while(startQueue.Count > 0)
		{
			var startEvent = startQueue.Dequeue();
			start(startEvent);
			yield return null;
		}

		autoStart = true;
	}

	/// <summary>
	/// Does nothing until autoStart is set, so objects added early keep queuing until enableStart
	/// or enableStartAsync runs.
	/// </summary>
	public void runStarts()
	{
		if (autoStart)
			while (startQueue.Count > 0)
			{
				var startEvent = startQueue.Dequeue();
				start(startEvent);
			}
	}

	public void runFixedStarts()
	{
		while (fixedStartQueue.Count > 0)
		{
			var fixedStartEvent = fixedStartQueue.Dequeue();
			fixedStart(fixedStartEvent);
		}

		// runs once after all starts events
		while (fixedLateStartQueue.Count > 0)
		{
			var fixedLateStartEvent = fixedLateStartQueue.Dequeue();
			fixedLateStart(fixedLateStartEvent);
		}
	}


	/// <summary>
	/// Unity objects compare equal to null once destroyed, even though the reference is still set.
	/// SerializedMonoBehaviour additionally reports non-existence through exists().
	/// </summary>
	private bool IsNull<T>(T x) where T : class
	{
		if (x is SerializedMonoBehaviour && !(x as SerializedMonoBehaviour).exists())
			return true;

		if (x is UnityEngine.Object)
			return (x as UnityEngine.Object) == null;

		return x == null;
	}

	/// <summary>
	/// Objects that are not MonoBehaviours count as always enabled.
	/// </summary>
	private bool isEnabled(IEventedObject x)
	{
		var monoBehaviour = x as MonoBehaviour;
		return monoBehaviour == null || monoBehaviour.isActiveAndEnabled;
	}

	private void Update()
	{
		if (!autoStart || !updatesEnabled)
			return;

		runStarts();

		// While paused, FixedUpdate skips the tick. Here unscaled time is accumulated into
		// fixed-size steps so fixedUpdateCount and sync keep advancing. For example, with
		// fixedDeltaTime 0.02 and a 0.05 frame, two ticks run and 0.01 carries over.
		if (CommandController.Instance.gameIsPaused)
		{
			var deltaDeltaTime = Time.unscaledDeltaTime;

			// slow pausing during sync
			if (CommandController.Instance.isInMultiplayerMode() &&
			    CommandController.Instance.multiplayerController.ownState != null &&
			    !CommandController.Instance.multiplayerController.ownState.player.isMaster())
				deltaDeltaTime *= Mathf.Max(1, CommandController.Instance.multiplayerController.catchupSpeed);

			accumulatedPausedTickTime += deltaDeltaTime;

			// Rechecks the pause each pass because a tick can unpause the game, after which the
			// remaining steps belong to FixedUpdate.
			while (accumulatedPausedTickTime >= Time.fixedDeltaTime && CommandController.Instance.gameIsPaused)
			{
				accumulatedPausedTickTime -= Time.fixedDeltaTime;
				triggerFixedUpdateTick(false);
			}
		}

		if (updateObjects)
			for (var node = updateList.head; node != null; node = node.next)
				// This disabling check is done because of nested transforms! Unity handles this logic for all objects with monobehaviours.
				if (!node.disabled && isEnabled(node.value))
					update(node.value);
	}

	private void FixedUpdate()
	{
		triggerFixedUpdateTick(true);
	}

	/// <summary>
	/// isInFixedUpdate is false for the simulated ticks from Update while paused. Those ticks only
	/// run fixed starts, and never fixed updates or coroutines.
	/// </summary>
	private void triggerFixedUpdateTick(bool isInFixedUpdate)
	{
		if (!updateObjects || !fixedUpdatesEnabled) return;
		if (CommandController.Instance.isInMultiplayerMode() &&
		    CommandController.Instance.multiplayerController.logicTicksNeedToWait(isInFixedUpdate)) return;
		if (isInFixedUpdate && CommandController.Instance.gameIsPaused) return;

		// The pause state is read before and after the sync, because the sync itself can pause the
		// game. Fixed updates only run when neither reading shows a pause.
		var before = CommandController.Instance.gameIsPaused;

		// sync will pause the game automatically, but only if we run it in this order
		if (!syncPeopleThreadAndRunMultiplayerTick() || !updateObjects) return;

		var after = CommandController.Instance.gameIsPaused;
		var unpausedGameOrMultiplayer = isInFixedUpdate && !before && !after;

		if (!updateObjects) return;

		try
		{
			fixedUpdateCount++;

			if (unpausedGameOrMultiplayer)
				ThreadTime.update();

			triggerTickWithoutFixedUpdates();

			if (unpausedGameOrMultiplayer)
				triggerFixedUpdatesAndCoroutines();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		finally
		{
			// reset timer when pausing via sync, so the ticks are perfectly synced after sync performed
			// otherwise there could be problems with momentum being different on all clients
			// also, readjust timing when the game is paused manually
			if (after != before)
				accumulatedPausedTickTime = 0;

			// The people thread is resumed only on ticks that also ran fixed updates. On paused or
			// sync ticks it stays stopped after waitForPeopleThread.
			if (unpausedGameOrMultiplayer)
				GameController.Instance.park.resumePeopleThread();
		}
	}

	public void triggerTickWithoutFixedUpdates()
	{
		runFixedStarts();
	}

	/// <summary>
	/// Fixed updates run first, then deferred removals, then coroutines. Coroutines stopped during
	/// this tick are only removed on the next tick.
	/// </summary>
	private void triggerFixedUpdatesAndCoroutines()
	{
		for (var node = fixedUpdateList.head; node != null; node = node.next)
			// This disabling check is done because of nested transforms! Unity handles this logic for all objects with monobehaviours.
			if (!node.disabled && isEnabled(node.value))
				fixedUpdate(node.value);

		// if we remove during the update the node will be disabled so the moving count is messed up and other entries get removed, too
		foreach (IFixedUpdateEvent removeObject in removeFromFixedUpdateList)
			if (removeObject.fixedUpdateListNode != null)
			{
				fixedUpdateList.remove(removeObject.fixedUpdateListNode);
				removeObject.fixedUpdateListNode = null;
			}

		removeFromFixedUpdateList.Clear();

		// coroutines cannot be removed via removal through iteration because stop could be called from another routine
		// we must therefore save stops in a queue and remove them at the start of the update list

		// remove in update, too - otherwise coroutine stops wouldn't work, because
		// we can only remove from the list after iteration is complete
		// (because stop could have been called from within the routine)
		foreach (var remove in removedFixedCoroutines)
			fixedCoroutines.Remove(remove);
		removedFixedCoroutines.Clear();

		// Loops by index so a coroutine started from inside a running coroutine is appended and
		// run in the same pass.
		for (var i = 0; i < fixedCoroutines.Count; i++)
		{
			var coroutine = fixedCoroutines[i];
			if (!coroutine.run())
				removedFixedCoroutines.Add(coroutine);
		}
	}

	public void triggerSynchronizedUpdates()
	{
		for (var node = synchronizedUpdateList.head; node != null; node = node.next)
			// This disabling check is done because of nested transforms! Unity handles this logic for all objects with monobehaviours.
			if (!node.disabled && isEnabled(node.value))
				synchronizedUpdate(node.value);
	}

	public FixedCoroutine startFixedCoroutine(IEnumerator routine)
	{
		var coroutine = new FixedCoroutine(routine);
		fixedCoroutines.Add(coroutine);

		// return the routine so we can remove it at some point manually via stopFixedCoroutine()
		return coroutine;
	}

	/// <summary>
	/// Removal is deferred to the next fixed tick, so the routine may still run once more if it is
	/// stopped before its turn in this tick.
	/// </summary>
	public void stopFixedCoroutine(FixedCoroutine fixedCoroutine)
	{
		removedFixedCoroutines.Add(fixedCoroutine);
	}

	/// <summary>
	///     Stops people thread, syncs them to others and resumes again.
	///     Tick all object calculations that need to be in sync on all clients.
	///     Then execute on main thread.
	/// </summary>
	/// <returns>If something is desyncing the tick and needs to wait, this returns false, otherwise true.</returns>
	private bool syncPeopleThreadAndRunMultiplayerTick()
	{
		if (GameController.Instance == null) return false;

		var park = GameController.Instance.park;
		if (park == null) return false;

		// we are in singleplayer, so we don't need to sync anything
		// if a multiplayer game is not finished yet, we dont allow the people thread to advance
		if (!CommandController.Instance.isInMultiplayerMode())
		{
			if (!GameController.Instance.isQuittingGame)
			{
				park.waitForPeopleThread(); // finish sim thread
				triggerExecuteOnMainThread();
				CommandController.Instance.tick(); // singleplayer logic
			}

			return true;
		}

		var mc = CommandController.Instance.multiplayerController;

		// prevents concurrent modification exceptions in multiplayer mode
		// PeopleTick.tick modifies the deco dictionary, so we need to sync it before it is acessed in the main thread
		park.waitForPeopleThread(); // finish sim thread
		triggerExecuteOnMainThread();

		try
		{
			CommandController.Instance.tick(); // log tick
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}

		try
		{
			mc.tick(); // trigger sync pause on the next fixed update tick to execute on main thread
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}

		// While syncing, this returns false and the caller skips the rest of the tick.
		return !mc.isSyncing;
	}

	private void triggerExecuteOnMainThread()
	{
		try
		{
			// without this, the execute will buffer and not run directly, causing new gizmos to not have a worker id
			// becaues it is created in the execution step when things like generating a tracked ride (spline, pole...) take place
			// we don't have to hold the main thread process mono, we are in fixed update and executed by a Mono which is important to note

			ExecuteOnMainThread.isCurrentlyRunningOnMainThread = true;
			ExecuteOnMainThread.run();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		finally
		{
			ExecuteOnMainThread.isCurrentlyRunningOnMainThread = false;
		}
	}

	private void LateUpdate()
	{
		if (!updatesEnabled) return;
		runStarts();

		if (updateObjects)
			for (var node = lateUpdateList.head; node != null; node = node.next)
				// This disabling check is done because of nested transforms! Unity handles this logic for all objects with monobehaviours.
				if (!node.disabled && isEnabled(node.value))
					lateUpdate(node.value);
	}

	/// <summary>
	/// Each hook is wrapped so one failing object logs its error and does not stop the rest of the
	/// list.
	/// </summary>
	private void start(IStartEvent startEvent)
	{
		if (IsNull(startEvent)) return;

		try
		{
			startEvent.eventStart();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	private void fixedStart(IFixedStartEvent fixedStartEvent)
	{
		if (IsNull(fixedStartEvent)) return;

		try
		{
			fixedStartEvent.eventFixedStart();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	private void fixedLateStart(IFixedLateStartEvent fixedLateStartEvent)
	{
		if (IsNull(fixedLateStartEvent)) return;

		try
		{
			fixedLateStartEvent.eventFixedLateStart();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	private void update(IUpdateEvent updateEvent)
	{
		if (IsNull(updateEvent)) return;

		try
		{
			updateEvent.eventUpdate();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	private void synchronizedUpdate(ISynchronizedUpdateEvent synchronizedUpdateEvent)
	{
		if (IsNull(synchronizedUpdateEvent)) return;

		try
		{
			synchronizedUpdateEvent.eventSynchronizedUpdate();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	private void lateUpdate(ILateUpdateEvent lateUpdateEvent)
	{
		if (IsNull(lateUpdateEvent)) return;

		try
		{
			lateUpdateEvent.eventLateUpdate();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	private void fixedUpdate(IFixedUpdateEvent fixedUpdateEvent)
	{
		if (IsNull(fixedUpdateEvent)) return;

		try
		{
			fixedUpdateEvent.eventFixedUpdate();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Advances a plain IEnumerator once per unpaused fixed tick. The values it yields are ignored,
	/// so yielding only marks a one-tick wait.
	/// </summary>
	public class FixedCoroutine
	{
		private readonly IEnumerator routine;

		public FixedCoroutine(IEnumerator routine)
		{
			this.routine = routine;
		}

		public bool run()
		{
			return routine.MoveNext();
		}
	}
}
