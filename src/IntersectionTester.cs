/*
 * Static helpers that decide whether boxes, meshes and triangle lists intersect. Mesh tests first
 * reject by comparing bounding boxes, then check triangle by triangle with the triangle-box or
 * triangle-triangle test, returning true at the first hit.
 */
using UnityEngine;

public class IntersectionTester
{
    //Intersection helper methods
    public static bool BoundsBounds(Bounds bounds1, Bounds bounds2)
    {
        return bounds1.Intersects(bounds2);
    }

    public static bool BoundsMesh(Bounds bounds, BoundingMesh mesh)
    {
        //Early exit if the bounds do not intersect
        if (!bounds.Intersects(mesh.getBounds()))
            return false;
        //Otherwise, test each mesh triangle
        for (int i = 0; i < mesh.triangles.Length; i += 3)
        {
            // The box is passed as center and half-size extents, and each triangle's corners are
            // looked up in vertices through three consecutive entries of triangles.
            if (TriangleBoxIntersectionTest.intersects((bounds.center), bounds.extents, mesh.vertices[mesh.triangles[i]],
                mesh.vertices[mesh.triangles[i + 1]], mesh.vertices[mesh.triangles[i + 2]]))
            {
                return true;
            }
        }
        return false;
    }

    //Triangles are expected to be in local space
    public static bool BoundsTriangles(Bounds bounds, Vector3[] triangles)
    {
        // Triangles is a flat array with three vertices per triangle, so its length must be a
        // multiple of three.
        for (int i = 0; i < triangles.Length; i += 3)
        {
            if (TriangleBoxIntersectionTest.intersects(bounds.center, bounds.extents, triangles[i], triangles[i+1], triangles[i+2] ))
                return true;
        }
        return false;
    }
    
    public static bool MeshMesh(BoundingMesh mesh1, BoundingMesh mesh2)
    {
        if (!mesh1.getBounds().Intersects(mesh2.getBounds())) return false;
        // Every pair of triangles is tested, so 100 by 200 triangles means up to 20,000 tests; the
        // bounds check above skips this for meshes whose boxes are apart.
        for (int i = 0; i < mesh1.triangles.Length; i += 3)
        for (int j = 0; j < mesh2.triangles.Length; j += 3)
        {
            if (
                TriangleTriangleIntersectionTest2.TriangleIntersect(
                    mesh1.vertices[mesh1.triangles[i]], mesh1.vertices[mesh1.triangles[i + 1]], mesh1.vertices[mesh1.triangles[i + 2]],
                    mesh2.vertices[mesh2.triangles[j]], mesh2.vertices[mesh2.triangles[j + 1]], mesh2.vertices[mesh2.triangles[j + 2]])
                )
            {
                return true;
            }
        }
        return false;
    }

}
