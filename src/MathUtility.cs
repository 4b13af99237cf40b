using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small maths helpers: snapping to steps and to the 0.5-unit height grid, angle wrapping, and a
/// normally distributed random number.
/// </summary>
public static class MathUtility
{
	public const float deg2Rad = Mathf.PI / 180f;

	/// <summary>
	/// Height of one tile step; heights snap to multiples of it.
	/// </summary>
	public const float tileHeight = 0.5f;

	public static float roundToNearest(this float value, float step)
	{
		return Mathf.Round(value / step) * step;
	}

	public static float floorToNearest(this float value, float step)
	{
		return Mathf.Floor(value / step) * step;
	}

	public static float ceilToNearest(this float value, float step)
	{
		return Mathf.Ceil(value / step) * step;
	}

	public static float roundToTileY(float y)
	{
		return roundToNearest(y, tileHeight);
	}

	public static float floorToTileY(float y)
	{
		return floorToNearest(y, tileHeight);
	}

	public static float ceilToTileY(float y)
	{
		return ceilToNearest(y, tileHeight);
	}

	/// <summary>
	/// Whichever of the two has the larger magnitude, keeping its sign: maxByAbs(2, -3) is -3.
	/// </summary>
	public static float maxByAbs(float a, float b)
	{
		return Mathf.Abs(a) >= Mathf.Abs(b) ? a : b;
	}

	/// <summary>
	/// Orders the pair so that min is not greater than max.
	/// </summary>
	public static void minMax(ref int min, ref int max)
	{
		if (min > max)
		{
			int t = min;
			min = max;
			max = t;
		}
	}

	/// <summary>
	/// Wraps an angle in degrees into [0, 360).
	/// </summary>
	public static float normalizeAngle(this float angle)
	{
		angle %= 360f;
		return angle < 0f ? angle + 360f : angle;
	}

	/// <summary>
	/// Wraps an angle in degrees into (-180, 180].
	/// </summary>
	public static float normalizeAngle180(this float angle)
	{
		angle = normalizeAngle(angle);
		return angle > 180f ? angle - 360f : angle;
	}

	public static int normalizeAngle180(int angle)
	{
		angle %= 360;
		if (angle < 0)
		{
			angle += 360;
		}
		return angle > 180 ? angle - 360 : angle;
	}

	/// <summary>
	/// Moves the span from..to by whole turns so that from lies in [0, 360), keeping its length.
	/// </summary>
	public static void normalizeAngleSpan(ref float from, ref float to)
	{
		float normalizedFrom = normalizeAngle(from);
		to += normalizedFrom - from;
		from = normalizedFrom;
	}

	/// <summary>
	/// A normally distributed random value with the given mean and standard deviation
	/// (Box-Muller transform), drawn from the synchronized random generator.
	/// </summary>
	public static float boxMuller(float mean, float standardDeviation)
	{
		float u1 = Mathf.Max(1e-7f, 1f - RandomGenerator.Instance().Range(0f, 1f));
		float u2 = RandomGenerator.Instance().Range(0f, 1f);
		return mean + standardDeviation * Mathf.Sqrt(-2f * Mathf.Log(u1)) * Mathf.Sin(2f * Mathf.PI * u2);
	}

	/// <summary>
	/// Compares positions by exact value, for sets of grid points.
	/// </summary>
	public class Vector3Comparer : IEqualityComparer<Vector3>
	{
		public static readonly Vector3Comparer Default = new Vector3Comparer();

		public bool Equals(Vector3 a, Vector3 b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public int GetHashCode(Vector3 v)
		{
			return System.HashCode.Combine(v.x, v.y, v.z);
		}
	}
}
