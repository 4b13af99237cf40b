using System;
using UnityEngine;

/// <summary>
/// A cell of a whole-number grid, usable as a set or dictionary key. A world position converts to
/// the cell it lies in (each coordinate rounded down).
/// </summary>
public struct IntVector3 : IEquatable<IntVector3>
{
	public int x;
	public int y;
	public int z;

	public IntVector3(int x, int y, int z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public IntVector3(Vector3 position)
	{
		x = Mathf.FloorToInt(position.x);
		y = Mathf.FloorToInt(position.y);
		z = Mathf.FloorToInt(position.z);
	}

	public int sqrMagnitude
	{
		get { return x * x + y * y + z * z; }
	}

	public static implicit operator IntVector3(Vector3 position)
	{
		return new IntVector3(position);
	}

	public static implicit operator Vector3(IntVector3 v)
	{
		return new Vector3(v.x, v.y, v.z);
	}

	public static IntVector3 operator +(IntVector3 a, IntVector3 b)
	{
		return new IntVector3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	/// <summary>
	/// A world offset from the cell's corner.
	/// </summary>
	public static Vector3 operator +(IntVector3 a, Vector3 b)
	{
		return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public static IntVector3 operator -(IntVector3 a, IntVector3 b)
	{
		return new IntVector3(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public static bool operator ==(IntVector3 a, IntVector3 b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(IntVector3 a, IntVector3 b)
	{
		return !a.Equals(b);
	}

	public bool Equals(IntVector3 other)
	{
		return x == other.x && y == other.y && z == other.z;
	}

	public override bool Equals(object obj)
	{
		return obj is IntVector3 other && Equals(other);
	}

	public override int GetHashCode()
	{
		return x * 73856093 ^ y * 19349663 ^ z * 83492791;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ", " + z + ")";
	}
}
