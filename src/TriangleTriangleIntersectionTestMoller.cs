using UnityEngine;

/// <summary>
/// Whether two triangles touch, by Moller's interval test: each triangle cuts the other's plane
/// in a segment of the planes' common line, and the triangles touch where the two segments
/// overlap. Triangles lying in one plane are left to the separating axis test.
/// </summary>
public static class TriangleTriangleIntersectionTestMoller
{
	public static bool intersects(Vector3 a0, Vector3 a1, Vector3 a2, Vector3 b0, Vector3 b1, Vector3 b2)
	{
		Vector3[] a = { a0, a1, a2 };
		Vector3[] b = { b0, b1, b2 };
		Vector3 normalA = Vector3.Cross(a1 - a0, a2 - a0);
		Vector3 normalB = Vector3.Cross(b1 - b0, b2 - b0);
		float[] distancesA = signedDistances(a, normalB, b0);
		float[] distancesB = signedDistances(b, normalA, a0);
		if (oneSide(distancesA) || oneSide(distancesB))
		{
			return false;
		}
		Vector3 line = Vector3.Cross(normalA, normalB);
		if (line.sqrMagnitude < 1e-12f)
		{
			return TriangleTriangleIntersectionTest2.TriangleIntersect(a0, a1, a2, b0, b1, b2);
		}
		float minA, maxA, minB, maxB;
		interval(a, distancesA, line, out minA, out maxA);
		interval(b, distancesB, line, out minB, out maxB);
		return maxA >= minB && maxB >= minA;
	}

	private static float[] signedDistances(Vector3[] triangle, Vector3 planeNormal, Vector3 planePoint)
	{
		float[] distances = new float[3];
		for (int i = 0; i < 3; i++)
		{
			distances[i] = Vector3.Dot(planeNormal, triangle[i] - planePoint);
		}
		return distances;
	}

	private static bool oneSide(float[] d)
	{
		return (d[0] > 0f && d[1] > 0f && d[2] > 0f) || (d[0] < 0f && d[1] < 0f && d[2] < 0f);
	}

	/// <summary>
	/// The part of the common line inside the triangle, as positions along the line: vertices on
	/// the plane and the points where edges cross it.
	/// </summary>
	private static void interval(Vector3[] triangle, float[] d, Vector3 line, out float min, out float max)
	{
		min = float.MaxValue;
		max = float.MinValue;
		for (int i = 0; i < 3; i++)
		{
			int j = (i + 1) % 3;
			float pi = Vector3.Dot(line, triangle[i]);
			if (d[i] == 0f)
			{
				min = Mathf.Min(min, pi);
				max = Mathf.Max(max, pi);
			}
			if (d[i] * d[j] < 0f)
			{
				float t = pi + (Vector3.Dot(line, triangle[j]) - pi) * d[i] / (d[i] - d[j]);
				min = Mathf.Min(min, t);
				max = Mathf.Max(max, t);
			}
		}
	}
}
