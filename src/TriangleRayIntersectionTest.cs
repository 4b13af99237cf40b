using UnityEngine;

/// <summary>
/// Where a ray meets a triangle, from either side (Moller-Trumbore).
/// </summary>
public static class TriangleRayIntersectionTest
{
	private const float epsilon = 1e-7f;

	/// <summary>
	/// distance is how far along the ray the hit lies; hits behind the ray's origin don't count.
	/// </summary>
	public static bool intersects(Vector3 a, Vector3 b, Vector3 c, Ray ray, out float distance)
	{
		distance = 0f;
		Vector3 edge1 = b - a;
		Vector3 edge2 = c - a;
		Vector3 p = Vector3.Cross(ray.direction, edge2);
		float determinant = Vector3.Dot(edge1, p);
		if (Mathf.Abs(determinant) < epsilon)
		{
			return false;
		}
		float inverse = 1f / determinant;
		Vector3 toOrigin = ray.origin - a;
		float u = Vector3.Dot(toOrigin, p) * inverse;
		if (u < 0f || u > 1f)
		{
			return false;
		}
		Vector3 q = Vector3.Cross(toOrigin, edge1);
		float v = Vector3.Dot(ray.direction, q) * inverse;
		if (v < 0f || u + v > 1f)
		{
			return false;
		}
		distance = Vector3.Dot(edge2, q) * inverse;
		return distance >= 0f;
	}
}
