/*
 * Keeps an axis-aligned box in world space for collision and culling. The local box in bounds is
 * turned into liveBounds using the base class's position, rotation and scale whenever setBounds
 * runs or the position changes. Visibility, ray and box tests all read liveBounds, and tests
 * against meshes go to IntersectionTester.
 */
using UnityEngine;

public class BoundingBox : BoundingVolume
{
	public Bounds bounds;

	/// <summary>
	/// World-space copy of bounds, rebuilt on every position change; it stays at its default value
	/// until setBounds or a position change has run.
	/// </summary>
	private Bounds liveBounds;

	public void setBounds(Bounds bounds)
	{
		this.bounds = bounds;
		onChangedPosition();
	}

	protected override void onChangedPosition()
	{
		recalculateBounds();
		base.onChangedPosition();
	}

	private void recalculateBounds()
	{
		liveBounds = transformBounds(bounds);
	}

	public override bool isVisible(Plane[] cameraFrustumPlanes)
	{
		return GeometryUtility.TestPlanesAABB(cameraFrustumPlanes, liveBounds);
	}

	public override bool collides(BoundingBox boundingBox)
	{
		return IntersectionTester.BoundsBounds(getBounds(), boundingBox.getBounds());
	}

	public override bool collides(BoundingMesh boundingMesh)
	{
		return IntersectionTester.BoundsMesh(getBounds(), boundingMesh);
	}

	public override bool collides(Bounds bounds)
	{
		return IntersectionTester.BoundsBounds(getBounds(), bounds);
	}

	public override bool collides(Ray ray, out float distance)
	{
		return collides(ray, float.PositiveInfinity, out distance);
	}

	public override bool collides(Ray ray, float maxDistance, out float distance)
	{
		// IntersectRay gives the distance along the ray to where it enters the box; a hit farther
		// than maxDistance is rejected, though distance still holds it.
		if (!liveBounds.IntersectRay(ray, out distance))
		{
			return false;
		}
		return distance <= maxDistance;
	}

	public override Bounds getBounds()
	{
		return liveBounds;
	}

	/// <summary>
	/// Only the min and max corners are rotated, then scaled per world axis, then reordered with
	/// Min/Max so min stays below max. For example, a 90° turn about Y maps min (-1,0,-2) to
	/// (-2,0,1) and max (1,1,2) to (2,1,-1), giving min (-2,0,-1) and max (2,1,1).
	/// </summary>
	public Bounds transformBounds(Bounds bounds)
	{
		Vector3 rotatedMin = base.rotation * bounds.min;
		rotatedMin.x *= base.scale.x;
		rotatedMin.y *= base.scale.y;
		rotatedMin.z *= base.scale.z;
		Vector3 rotatedMax = base.rotation * bounds.max;
		rotatedMax.x *= base.scale.x;
		rotatedMax.y *= base.scale.y;
		rotatedMax.z *= base.scale.z;
		bounds.min = Vector3.Min(rotatedMin, rotatedMax) + base.position;
		bounds.max = Vector3.Max(rotatedMin, rotatedMax) + base.position;
		if (hasMask(Layers.Buildvolume))
		{
			bounds.size -= new Vector3(0.01f, 0.01f, 0.01f);
		}
		return bounds;
	}
}
