using UnityEngine;

/// <summary>
/// Whether a triangle touches an axis-aligned box, by the separating axis test: the box's three
/// axes, the triangle's normal and the nine crosses of box axes with triangle edges.
/// </summary>
public static class TriangleBoxIntersectionTest
{
	private static readonly Vector3[] boxAxes = { Vector3.right, Vector3.up, Vector3.forward };

	public static bool intersects(Vector3 boxCenter, Vector3 boxExtents, Vector3 v0, Vector3 v1, Vector3 v2)
	{
		// Moves the box to the origin.
		v0 -= boxCenter;
		v1 -= boxCenter;
		v2 -= boxCenter;
		Vector3 e0 = v1 - v0;
		Vector3 e1 = v2 - v1;
		Vector3 e2 = v0 - v2;

		for (int i = 0; i < 3; i++)
		{
			if (separates(boxAxes[i], boxExtents, v0, v1, v2)
				|| separates(Vector3.Cross(boxAxes[i], e0), boxExtents, v0, v1, v2)
				|| separates(Vector3.Cross(boxAxes[i], e1), boxExtents, v0, v1, v2)
				|| separates(Vector3.Cross(boxAxes[i], e2), boxExtents, v0, v1, v2))
			{
				return false;
			}
		}
		return !separates(Vector3.Cross(e0, e1), boxExtents, v0, v1, v2);
	}

	/// <summary>
	/// Whether the triangle's and the box's shadows on the axis are apart. A zero axis (from
	/// parallel edges) separates nothing.
	/// </summary>
	private static bool separates(Vector3 axis, Vector3 extents, Vector3 v0, Vector3 v1, Vector3 v2)
	{
		float p0 = Vector3.Dot(v0, axis);
		float p1 = Vector3.Dot(v1, axis);
		float p2 = Vector3.Dot(v2, axis);
		float r = extents.x * Mathf.Abs(axis.x) + extents.y * Mathf.Abs(axis.y) + extents.z * Mathf.Abs(axis.z);
		return Mathf.Min(p0, Mathf.Min(p1, p2)) > r || Mathf.Max(p0, Mathf.Max(p1, p2)) < -r;
	}
}
