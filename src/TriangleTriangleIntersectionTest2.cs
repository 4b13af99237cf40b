using UnityEngine;

/// <summary>
/// Whether two triangles touch, by the separating axis test: both normals, the nine crosses of
/// their edges and, for triangles in one plane, each edge crossed with the normal.
/// </summary>
public static class TriangleTriangleIntersectionTest2
{
	public static bool TriangleIntersect(Vector3 a0, Vector3 a1, Vector3 a2, Vector3 b0, Vector3 b1, Vector3 b2)
	{
		Vector3[] a = { a0, a1, a2 };
		Vector3[] b = { b0, b1, b2 };
		Vector3[] edgesA = { a1 - a0, a2 - a1, a0 - a2 };
		Vector3[] edgesB = { b1 - b0, b2 - b1, b0 - b2 };
		Vector3 normalA = Vector3.Cross(edgesA[0], edgesA[1]);
		Vector3 normalB = Vector3.Cross(edgesB[0], edgesB[1]);
		if (separates(normalA, a, b) || separates(normalB, a, b))
		{
			return false;
		}
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				if (separates(Vector3.Cross(edgesA[i], edgesB[j]), a, b))
				{
					return false;
				}
			}
			if (separates(Vector3.Cross(normalA, edgesA[i]), a, b) || separates(Vector3.Cross(normalB, edgesB[i]), a, b))
			{
				return false;
			}
		}
		return true;
	}

	private static bool separates(Vector3 axis, Vector3[] a, Vector3[] b)
	{
		if (axis.sqrMagnitude < 1e-12f)
		{
			return false;
		}
		float minA = float.MaxValue, maxA = float.MinValue, minB = float.MaxValue, maxB = float.MinValue;
		for (int i = 0; i < 3; i++)
		{
			float pa = Vector3.Dot(a[i], axis);
			float pb = Vector3.Dot(b[i], axis);
			minA = Mathf.Min(minA, pa);
			maxA = Mathf.Max(maxA, pa);
			minB = Mathf.Min(minB, pb);
			maxB = Mathf.Max(maxB, pb);
		}
		return maxA < minB || maxB < minA;
	}
}
