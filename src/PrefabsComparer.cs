/*
 * Compares Prefabs values with == and hashes each one by its integer value, so they can be used as
 * keys in hashed collections.
 */
using System.Collections.Generic;

public class PrefabsComparer : IEqualityComparer<Prefabs>
{
	public static readonly PrefabsComparer Instance = new PrefabsComparer();

	public bool Equals(Prefabs x, Prefabs y)
	{
		return x == y;
	}

	public int GetHashCode(Prefabs obj)
	{
		return (int)obj;
	}
}
