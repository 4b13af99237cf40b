/*
 * A lazily created singleton maps each Transform to the CachedTransform instances registered on
 * it, so a cache that refreshes can refresh its siblings. cleanup drops the instance, and the next
 * Instance access starts with empty maps.
 */
using System.Collections.Generic;
using UnityEngine;

public class CachedTransformSynchronizer
{
	public static CachedTransformSynchronizer Instance
	{
		get
		{
			if (CachedTransformSynchronizer.__instance == null)
			{
				CachedTransformSynchronizer.__instance = new CachedTransformSynchronizer();
			}
			return CachedTransformSynchronizer.__instance;
		}
	}

	public static void cleanup()
	{
		CachedTransformSynchronizer.__instance = null;
	}

	public void addAssoc(Transform transform, CachedTransform cachedTransform)
	{
		List<CachedTransform> list = null;
		if (!this.transformCachedTransformsAssoc.TryGetValue(transform, out list))
		{
			list = new List<CachedTransform>(1);
			this.transformCachedTransformsAssoc.Add(transform, list);
		}
		list.Add(cachedTransform);
	}

	/// <summary>
	/// The Transform's list stays in the map even when empty, and an unknown Transform is ignored.
	/// </summary>
	public void removeAssoc(Transform transform, CachedTransform cachedTransform)
	{
		List<CachedTransform> list = null;
		if (this.transformCachedTransformsAssoc.TryGetValue(transform, out list))
		{
			list.Remove(cachedTransform);
		}
	}

	/// <summary>
	/// TryGetValue sets result to null when the key is missing, hence the reassignment. Unknown
	/// Transforms get the one shared empty list, so callers must not add to it.
	/// </summary>
	public List<CachedTransform> getCachedTransforms(Transform transform)
	{
		List<CachedTransform> result = this.emptyResult;
		if (!this.transformCachedTransformsAssoc.TryGetValue(transform, out result))
		{
			result = this.emptyResult;
		}
		return result;
	}

	public void add(CachedTransform cachedTransform)
	{
		this.cachedTransforms.Add(cachedTransform);
	}

	public static CachedTransformSynchronizer __instance;

	private List<CachedTransform> cachedTransforms = new List<CachedTransform>();

	private Dictionary<Transform, List<CachedTransform>> transformCachedTransformsAssoc = new Dictionary<Transform, List<CachedTransform>>();

	private List<CachedTransform> emptyResult = new List<CachedTransform>();
}
