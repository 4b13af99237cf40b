using System;
using UnityEngine;

/// <summary>
/// The position of a tile of the park: x and z are whole numbers, the tile's ground corner,
/// y its height (a multiple of the tile height). Converts to the world position of that corner.
/// </summary>
public struct TileVector3 : IEquatable<TileVector3>
{
	public static readonly TileVector3 forward = new TileVector3(0, 0, 1);
	public static readonly TileVector3 back = new TileVector3(0, 0, -1);
	public static readonly TileVector3 left = new TileVector3(-1, 0, 0);
	public static readonly TileVector3 right = new TileVector3(1, 0, 0);

	public int x;
	public float y;
	public int z;

	public TileVector3(int x, float y, int z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public TileVector3(Vector3 position)
	{
		x = Mathf.FloorToInt(position.x);
		y = MathUtility.roundToTileY(position.y);
		z = Mathf.FloorToInt(position.z);
	}

	public static float Dot(TileVector3 a, TileVector3 b)
	{
		return a.x * b.x + a.y * b.y + a.z * b.z;
	}

	public static implicit operator Vector3(TileVector3 v)
	{
		return new Vector3(v.x, v.y, v.z);
	}

	public static TileVector3 operator +(TileVector3 a, TileVector3 b)
	{
		return new TileVector3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public static TileVector3 operator -(TileVector3 a, TileVector3 b)
	{
		return new TileVector3(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public static TileVector3 operator -(TileVector3 a)
	{
		return new TileVector3(-a.x, -a.y, -a.z);
	}

	public static bool operator ==(TileVector3 a, TileVector3 b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(TileVector3 a, TileVector3 b)
	{
		return !a.Equals(b);
	}

	public bool Equals(TileVector3 other)
	{
		return x == other.x && y == other.y && z == other.z;
	}

	public override bool Equals(object obj)
	{
		return obj is TileVector3 other && Equals(other);
	}

	public override int GetHashCode()
	{
		return x * 73856093 ^ y.GetHashCode() * 19349663 ^ z * 83492791;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ", " + z + ")";
	}
}
