using UnityEngine;

/// <summary>
/// Whether two triangles touch, by orientation (signed volume) predicates only: an edge crosses a
/// triangle when its ends lie on opposite sides of the triangle's plane and it passes inside all
/// three of the triangle's edges. Triangles lying in one plane are left to the separating axis
/// test.
/// </summary>
public static class TriTriOverlap
{
	public static bool TriTriIntersect(Vector3 a0, Vector3 a1, Vector3 a2, Vector3 b0, Vector3 b1, Vector3 b2)
	{
		if (orient(a0, a1, a2, b0) == 0f && orient(a0, a1, a2, b1) == 0f && orient(a0, a1, a2, b2) == 0f)
		{
			return TriangleTriangleIntersectionTest2.TriangleIntersect(a0, a1, a2, b0, b1, b2);
		}
		return crosses(a0, a1, b0, b1, b2) || crosses(a1, a2, b0, b1, b2) || crosses(a2, a0, b0, b1, b2)
			|| crosses(b0, b1, a0, a1, a2) || crosses(b1, b2, a0, a1, a2) || crosses(b2, b0, a0, a1, a2);
	}

	/// <summary>
	/// Six times the signed volume of the tetrahedron a, b, c, d.
	/// </summary>
	private static float orient(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
	{
		return Vector3.Dot(Vector3.Cross(b - a, c - a), d - a);
	}

	private static bool crosses(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c)
	{
		float sideP = orient(a, b, c, p);
		float sideQ = orient(a, b, c, q);
		if (sideP * sideQ > 0f || (sideP == 0f && sideQ == 0f))
		{
			return false;
		}
		float ab = orient(p, q, a, b);
		float bc = orient(p, q, b, c);
		float ca = orient(p, q, c, a);
		return (ab >= 0f && bc >= 0f && ca >= 0f) || (ab <= 0f && bc <= 0f && ca <= 0f);
	}
}
