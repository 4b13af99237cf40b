using UnityEngine;

/// <summary>
/// Whether two triangles touch, by casting each triangle's edges as rays against the other
/// triangle: one edge crossing the other triangle is enough. Triangles lying in one plane, where
/// edges slide along the surface, are left to the separating axis test.
/// </summary>
public static class TriangleTriangleIntersectionTest
{
	public static bool TriangleIntersect(Vector3 a0, Vector3 a1, Vector3 a2, Vector3 b0, Vector3 b1, Vector3 b2)
	{
		Vector3 normalA = Vector3.Cross(a1 - a0, a2 - a0);
		if (Vector3.Cross(normalA, Vector3.Cross(b1 - b0, b2 - b0)).sqrMagnitude < 1e-12f && Mathf.Abs(Vector3.Dot(normalA, b0 - a0)) < 1e-6f)
		{
			return TriangleTriangleIntersectionTest2.TriangleIntersect(a0, a1, a2, b0, b1, b2);
		}
		return edgeHits(a0, a1, b0, b1, b2) || edgeHits(a1, a2, b0, b1, b2) || edgeHits(a2, a0, b0, b1, b2)
			|| edgeHits(b0, b1, a0, a1, a2) || edgeHits(b1, b2, a0, a1, a2) || edgeHits(b2, b0, a0, a1, a2);
	}

	private static bool edgeHits(Vector3 from, Vector3 to, Vector3 t0, Vector3 t1, Vector3 t2)
	{
		float length = Vector3.Distance(from, to);
		float distance;
		return length > 0f && TriangleRayIntersectionTest.intersects(t0, t1, t2, new Ray(from, (to - from) / length), out distance) && distance <= length;
	}
}
