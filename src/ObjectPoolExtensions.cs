using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of often spawned prefabs: Recycle deactivates an instance and keeps it for the
/// next Spawn of the same prefab instead of destroying it. Prefabs without a pool are instantiated
/// and destroyed as usual.
/// </summary>
public static class ObjectPoolExtensions
{
	private static readonly Dictionary<GameObject, Stack<GameObject>> pooledObjects = new Dictionary<GameObject, Stack<GameObject>>();
	private static readonly Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject>();

	public static void CreatePool(this GameObject prefab)
	{
		if (prefab != null && !pooledObjects.ContainsKey(prefab))
		{
			pooledObjects.Add(prefab, new Stack<GameObject>());
		}
	}

	public static void CreatePool<T>(this T prefab) where T : Component
	{
		if (prefab != null)
		{
			prefab.gameObject.CreatePool();
		}
	}

	public static GameObject Spawn(this GameObject prefab)
	{
		return Spawn(prefab, null);
	}

	/// <summary>
	/// The instance is placed at the parent's origin.
	/// </summary>
	public static GameObject Spawn(this GameObject prefab, Transform parent)
	{
		GameObject instance = take(prefab, parent);
		instance.transform.localPosition = Vector3.zero;
		instance.SetActive(true);
		return instance;
	}

	/// <summary>
	/// The instance is placed at the given world position.
	/// </summary>
	public static GameObject Spawn(this GameObject prefab, Transform parent, Vector3 position)
	{
		GameObject instance = take(prefab, parent);
		instance.transform.position = position;
		instance.SetActive(true);
		return instance;
	}

	public static T Spawn<T>(this T prefab) where T : Component
	{
		return prefab.gameObject.Spawn().GetComponent<T>();
	}

	public static T Spawn<T>(this T prefab, Transform parent) where T : Component
	{
		return prefab.gameObject.Spawn(parent).GetComponent<T>();
	}

	public static T Spawn<T>(this T prefab, Transform parent, Vector3 position) where T : Component
	{
		return prefab.gameObject.Spawn(parent, position).GetComponent<T>();
	}

	public static void Recycle(this GameObject instance)
	{
		GameObject prefab;
		if (instance == null)
		{
			return;
		}
		if (!spawnedObjects.TryGetValue(instance, out prefab))
		{
			Object.Destroy(instance);
			return;
		}
		spawnedObjects.Remove(instance);
		instance.SetActive(false);
		instance.transform.SetParent(null, false);
		pooledObjects[prefab].Push(instance);
	}

	public static void Recycle<T>(this T instance) where T : Component
	{
		if (instance != null)
		{
			instance.gameObject.Recycle();
		}
	}

	/// <summary>
	/// An instance from the prefab's pool if it has one left, else a new one; pooled instances are
	/// remembered so that Recycle can give them back.
	/// </summary>
	private static GameObject take(GameObject prefab, Transform parent)
	{
		Stack<GameObject> pool;
		if (!pooledObjects.TryGetValue(prefab, out pool))
		{
			return Object.Instantiate(prefab, parent, false);
		}
		GameObject instance = null;
		while (instance == null && pool.Count > 0)
		{
			instance = pool.Pop();
		}
		if (instance == null)
		{
			instance = Object.Instantiate(prefab, parent, false);
		}
		else
		{
			instance.transform.SetParent(parent, false);
		}
		spawnedObjects[instance] = prefab;
		return instance;
	}
}
