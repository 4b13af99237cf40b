/*
 * Compares ScriptableObjectPrefab values with == and hashes each by its int conversion, through
 * one shared instance, for hashed collections.
 */
using System.Collections.Generic;

public class ScriptableObjectPrefabComparer : IEqualityComparer<ScriptableObjectPrefab>
{
	public static readonly ScriptableObjectPrefabComparer Instance = new ScriptableObjectPrefabComparer();

	public bool Equals(ScriptableObjectPrefab x, ScriptableObjectPrefab y)
	{
		return x == y;
	}

	public int GetHashCode(ScriptableObjectPrefab obj)
	{
		return (int)obj;
	}
}
