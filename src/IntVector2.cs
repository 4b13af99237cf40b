using System;

/// <summary>
/// A pair of whole numbers, such as a tile's x and z, usable as a set or dictionary key.
/// </summary>
public struct IntVector2 : IEquatable<IntVector2>
{
	public int x;
	public int y;

	public IntVector2(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public bool Equals(IntVector2 other)
	{
		return x == other.x && y == other.y;
	}

	public override bool Equals(object obj)
	{
		return obj is IntVector2 other && Equals(other);
	}

	public override int GetHashCode()
	{
		return x * 73856093 ^ y * 19349663;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
