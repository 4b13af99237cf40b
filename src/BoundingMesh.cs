/*
 * Holds a triangle mesh in world space. setMesh stores the local vertices and their local min and
 * max corners. Every position change then rewrites the world vertex array and rebuilds a box from
 * the rotated min and max corners. Ray tests check that box first and only then walk the
 * triangles. Box and mesh overlap tests go to IntersectionTester, and isVisible always reports
 * true.
 */
using UnityEngine;

public class BoundingMesh : BoundingVolume
{
	private Vector3[] localVertices;

	private Bounds bounds;

	private Vector3 localMin;

	private Vector3 localMax;

	public Vector3[] vertices { get; private set; }

	public int[] triangles { get; private set; }

	public void setMesh(Vector3[] vertices, int[] triangles)
	{
		// Cleared so that onChangedPosition allocates a world array matching the new vertex count.
		this.vertices = null;
		localVertices = vertices;
		this.triangles = triangles;
		// The first vertex seeds min and max, so an empty vertex array throws here.
		localMin = vertices[0];
		localMax = vertices[0];
		foreach (Vector3 vertex in vertices)
		{
			localMin = Vector3.Min(localMin, vertex);
			localMax = Vector3.Max(localMax, vertex);
		}
		// Scale is not passed here, and the world vertices below apply only rotation and position.
		setPosition(base.transform.position, base.transform.rotation);
	}

	public void setBounds(Bounds bounds)
	{
		this.bounds = bounds;
	}

	protected override void onChangedPosition()
	{
		// Before setMesh has run there is nothing to transform, so only the base registration step
		// runs.
		if (localVertices == null)
		{
			base.onChangedPosition();
			return;
		}
		if (this.vertices == null)
		{
			this.vertices = new Vector3[localVertices.Length];
		}
		for (int i = 0; i < localVertices.Length; i++)
		{
			this.vertices[i] = base.rotation * localVertices[i] + base.position;
		}
		Vector3 rotatedMin = base.rotation * localMin + base.position;
		Vector3 rotatedMax = base.rotation * localMax + base.position;
		bounds.SetMinMax(Vector3.Min(rotatedMin, rotatedMax), Vector3.Max(rotatedMin, rotatedMax));
		base.onChangedPosition();
	}

	public override bool isVisible(Plane[] cameraFrustumPlanes)
	{
		return true;
	}

	public override bool collides(BoundingBox boundingBox)
	{
		return IntersectionTester.BoundsMesh(boundingBox.getBounds(), this);
	}

	public override bool collides(BoundingMesh boundingMesh)
	{
		return IntersectionTester.MeshMesh(this, boundingMesh);
	}

	public override bool collides(Bounds bounds)
	{
		return IntersectionTester.BoundsMesh(bounds, this);
	}

	public override bool collides(Ray ray, out float distance)
	{
		// This overload tests only the box and never looks at the triangles.
		return bounds.IntersectRay(ray, out distance);
	}

	public override bool collides(Ray ray, float maxDistance, out float distance)
	{
		if (!bounds.IntersectRay(ray, out distance))
		{
			return false;
		}
		if (maxDistance < distance)
		{
			return false;
		}
		// Indices are read in threes. The first triangle hit within maxDistance returns, which is
		// not necessarily the nearest one, and distance holds that hit.
		for (int i = 0; i < triangles.Length; i += 3)
		{
			if (TriangleRayIntersectionTest.intersects(this.vertices[triangles[i]], this.vertices[triangles[i + 1]], this.vertices[triangles[i + 2]], ray, out distance) && distance <= maxDistance)
			{
				return true;
			}
		}
		return false;
	}

	public override Bounds getBounds()
	{
		return bounds;
	}
}
