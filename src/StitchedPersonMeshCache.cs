/*
 * Keeps stitched person meshes for the whole run, keyed by the three part objects' instance IDs.
 * Instance creates its own GameObject on first use and marks it to survive scene loads. Callers
 * check contains and then either add, which inserts an empty entry for them to fill, or get.
 */
using System.Collections.Generic;
using UnityEngine;

internal class StitchedPersonMeshCache : MonoBehaviour
{
	public class CachedPersonMeshEntry
	{
		public Mesh sharedMesh;

		public string[] boneNames;

		public Material sharedMaterial;
	}

	private Dictionary<string, CachedPersonMeshEntry> meshCache = new Dictionary<string, CachedPersonMeshEntry>();

	private static StitchedPersonMeshCache __instance;

	public static StitchedPersonMeshCache Instance
	{
		get
		{
			if ((UnityEngine.Object)__instance == (UnityEngine.Object)null)
			{
				GameObject gameObject = new GameObject("StitchedPersonMeshCache");
				__instance = gameObject.AddComponent<StitchedPersonMeshCache>();
				// Keeps the cache alive across scene loads, so stitched meshes are reused between
				// scenes.
				UnityEngine.Object.DontDestroyOnLoad(__instance);
			}
			return __instance;
		}
	}

	public bool contains(GameObject headGO, GameObject torsoGO, GameObject legsGO)
	{
		return meshCache.ContainsKey(getHash(headGO, torsoGO, legsGO));
	}

	public CachedPersonMeshEntry get(GameObject headGO, GameObject torsoGO, GameObject legsGO)
	{
		// The indexer throws if the key is absent; call contains first.
		return meshCache[getHash(headGO, torsoGO, legsGO)];
	}

	public CachedPersonMeshEntry add(Mesh mesh, GameObject headGO, GameObject torsoGO, GameObject legsGO)
	{
		CachedPersonMeshEntry cachedPersonMeshEntry = new CachedPersonMeshEntry();
		// Dictionary.Add throws on a duplicate key, so a combination must be added only once.
		meshCache.Add(getHash(headGO, torsoGO, legsGO), cachedPersonMeshEntry);
		return cachedPersonMeshEntry;
	}

	public string getHash(GameObject headGO, GameObject torsoGO, GameObject legsGO)
	{
		// For example, head ID 10, no torso and legs ID 30 give "10//30". Instance IDs last only
		// for the session, so keys don't carry across runs.
		return ((headGO != null) ? headGO.GetInstanceID().ToString() : "") + "/" + ((torsoGO != null) ? torsoGO.GetInstanceID().ToString() : "") + "/" + ((legsGO != null) ? legsGO.GetInstanceID().ToString() : "");
	}
}
