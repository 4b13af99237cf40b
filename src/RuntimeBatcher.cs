/*
 * Merges static meshes into per-cell static batches at runtime. Objects are queued with
 * addToBatchQueue; Update starts batchLoop once the queue is non-empty, which waits ten unscaled
 * seconds, sorts every queued object's meshes into a 20-unit grid, then rebuilds one dirty cell
 * per frame. Each new queue entry stops a running loop, so the next Update restarts it and the
 * wait begins again. The instance is created on demand from an asset prefab under the park.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RuntimeBatcher : MonoBehaviour
{
	private class BatchEntry
	{
		public GameObject root;

		public List<GameObject> gameObjects = new List<GameObject>();

		public int gridIndex;

		public void add(GameObject go)
		{
			// Non-static objects are dropped and repeated adds are ignored.
			if (go.isStatic && !gameObjects.Contains(go))
			{
				gameObjects.Add(go);
			}
		}
	}

	/// <summary>
	/// Seconds; batchLoop uses the literal 10f, while the debug countdown uses this constant.
	/// </summary>
	private const int waitTimeBeforeRebatching = 10;

	/// <summary>
	/// getBatchGridIndex uses the literal 20f for the same cell size.
	/// </summary>
	private const int batchGridSize = 20;

	private Dictionary<int, BatchEntry> batchGrid = new Dictionary<int, BatchEntry>();

	private List<BatchEntry> needRebatching = new List<BatchEntry>();

	private List<GameObject> batchingQueue = new List<GameObject>();

	private Coroutine batchLoopCoroutine = null;

	private float debugLastRebatchTriggerTime = 0f;

	private static RuntimeBatcher __instance;

	public static RuntimeBatcher Instance
	{
		get
		{
			if (__instance == null)
			{
				// Created lazily on first access and parented to the park; OnDestroy clears the
				// field so the next access creates a fresh one.
				__instance = Instantiate(ScriptableSingleton<AssetManager>.Instance.runtimeBatcherGO);
				__instance.transform.parent = GameController.Instance.park.transform;
			}
			return __instance;
		}
	}

	private void Update()
	{
		if (Global.USE_RUNTIME_BATCHER && batchLoopCoroutine == null && batchingQueue.Count > 0)
		{
			batchLoopCoroutine = StartCoroutine(batchLoop());
		}
	}

	private void OnDestroy()
	{
		__instance = null;
	}

	public void startRebatchTimer()
	{
		if (Global.USE_RUNTIME_BATCHER)
		{
			startRebatchCoroutine();
		}
	}

	private void startRebatchCoroutine()
	{
		if (batchLoopCoroutine != null)
		{
			// Stopping discards the wait; entries already moved into needRebatching stay queued.
			StopCoroutine(batchLoopCoroutine);
			batchLoopCoroutine = null;
		}
	}

	private IEnumerator batchLoop()
	{
		debugLastRebatchTriggerTime = Time.realtimeSinceStartup;
		yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(10f));
		// The whole queue is sorted in one frame; only the rebatching below is spread over frames.
		while (batchingQueue.Count > 0)
		{
			GameObject go = batchingQueue[0];
			batchingQueue.RemoveAt(0);
			sortIntoGrid(go);
		}
		while (needRebatching.Count > 0)
		{
			BatchEntry batch = needRebatching[0];
			needRebatching.RemoveAt(0);
			rebatch(batch);
			// One cell per frame spreads the Combine cost instead of rebuilding every cell at
			// once.
			yield return new WaitForEndOfFrame();
		}
		batchLoopCoroutine = null;
	}

	public void addToBatchQueue(GameObject batchedObject)
	{
		if (Global.USE_RUNTIME_BATCHER)
		{
			if (!batchingQueue.Contains(batchedObject))
			{
				batchingQueue.Add(batchedObject);
			}
			startRebatchTimer();
		}
	}

	public void sortIntoGrid(GameObject batchedObjectRoot)
	{
		if (batchedObjectRoot == null)
		{
			return;
		}
		// Each MeshFilter is placed by its own position, so children of one root can land in
		// different cells.
		MeshFilter[] componentsInChildren = batchedObjectRoot.GetComponentsInChildren<MeshFilter>();
		foreach (MeshFilter meshFilter in componentsInChildren)
		{
			GameObject gameObject = meshFilter.gameObject;
			int batchGridIndex = getBatchGridIndex(gameObject.transform.position);
			if (!batchGrid.ContainsKey(batchGridIndex))
			{
				BatchEntry batchEntry = new BatchEntry();
				batchEntry.root = new GameObject("Batch " + batchGridIndex);
				batchEntry.root.transform.parent = transform;
				batchEntry.gridIndex = batchGridIndex;
				batchGrid.Add(batchGridIndex, batchEntry);
			}
			batchGrid[batchGridIndex].add(gameObject);
			if (!needRebatching.Contains(batchGrid[batchGridIndex]))
			{
				needRebatching.Add(batchGrid[batchGridIndex]);
			}
		}
	}

	private void rebatch(BatchEntry batchEntry)
	{
		for (int i = batchEntry.gameObjects.Count - 1; i >= 0; i--)
		{
			// Destroyed objects compare equal to null under Unity's operator and are dropped
			// before combining; walking backwards keeps indices valid across RemoveAt.
			if (batchEntry.gameObjects[i] == null)
			{
				batchEntry.gameObjects.RemoveAt(i);
			}
		}
		StaticBatchingUtility.Combine(batchEntry.gameObjects.ToArray(), batchEntry.root);
	}

	public int getBatchGridIndex(Vector3 position)
	{
		// Example: a 45 by 30 park gives xCells 3 and yCells 2; position (25, 5, 41) gives 1 + 0*3
		// + 2*3*2 = 13. Coordinates are not clamped to the park.
		int xCells = Mathf.CeilToInt(GameController.Instance.park.xSize / 20f);
		int yCells = Mathf.CeilToInt(GameController.Instance.park.ySize / 20f);
		return Mathf.FloorToInt(position.x / 20f) + Mathf.FloorToInt(position.y / 20f) * xCells + Mathf.FloorToInt(position.z / 20f) * xCells * yCells;
	}

	public virtual void drawDebugUI()
	{
		GUILayout.Label("RuntimeBatcher", Array.Empty<GUILayoutOption>());
		GUILayout.Label("Batching queue length: " + batchingQueue.Count, Array.Empty<GUILayoutOption>());
		if (batchLoopCoroutine != null)
		{
			// Seconds left since the loop last started; it reaches zero or below once the wait is
			// over and rebatching is still running.
			GUILayout.Label("Next rebatch in " + TextUtility.formatTime(waitTimeBeforeRebatching - Mathf.FloorToInt(Time.realtimeSinceStartup - debugLastRebatchTriggerTime)), Array.Empty<GUILayoutOption>());
		}
		if (!Global.USE_RUNTIME_BATCHER)
		{
			GUILayout.Label("RuntimeBatcher disabled", Array.Empty<GUILayoutOption>());
			if (GUILayout.Button("Trigger rebatching", Array.Empty<GUILayoutOption>()))
			{
				startRebatchCoroutine();
			}
		}
	}
}
