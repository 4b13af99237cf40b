// Stand-in for the octree library: a loose octree of objects by their bounds, answering which
// objects touch given bounds, a ray or triangles. Objects outside the tree's bounds are kept at the
// root and still found.
using System.Collections.Generic;
using UnityEngine;

public class BoundsOctree<T>
{
    const int maxObjectsPerNode = 8;

    readonly BoundsOctreeNode<T> root;

    /// <summary>looseness (1 or more) scales every node's bounds, so objects fit deeper.</summary>
    public BoundsOctree(float initialWorldSize, Vector3 initialWorldPos, float minNodeSize, float looseness)
    {
        root = new BoundsOctreeNode<T>(initialWorldSize, minNodeSize, looseness, initialWorldPos, maxObjectsPerNode);
    }

    public BoundsOctreeNode<T> getRootNode() => root;

    public void Add(T obj, Bounds objBounds) => root.Add(obj, objBounds);

    public bool Remove(T obj) => root.Remove(obj);

    public bool Remove(T obj, Bounds objBounds) => root.Remove(obj, objBounds);

    public void GetColliding(List<T> collidingWith, Bounds checkBounds)
    {
        collidingWith.Clear();
        root.GetColliding(checkBounds, collidingWith);
    }

    public void GetColliding(List<T> collidingWith, Ray checkRay, float maxDistance = float.PositiveInfinity)
    {
        collidingWith.Clear();
        root.GetColliding(checkRay, maxDistance, collidingWith);
    }

    public void GetColliding(List<T> collidingWith, ref Vector3[] triangles)
    {
        collidingWith.Clear();
        root.GetColliding(triangles, collidingWith);
    }
}

/// <summary>An octree over fixed world bounds, with up to maxObjectsPerNode objects a node before it splits.</summary>
public class Octree<T>
{
    readonly BoundsOctreeNode<T> root;

    public Octree(Bounds worldBounds, int maxObjectsPerNode, float minNodeSize)
    {
        Vector3 size = worldBounds.size;
        root = new BoundsOctreeNode<T>(Mathf.Max(size.x, Mathf.Max(size.y, size.z)), minNodeSize, 1f, worldBounds.center, maxObjectsPerNode);
    }

    public void add(T obj, Bounds objBounds) => root.Add(obj, objBounds);

    public bool remove(T obj, Bounds objBounds) => root.Remove(obj, objBounds);

    public void getColliding(Ray ray, float maxDistance, List<T> result)
    {
        result.Clear();
        root.GetColliding(ray, maxDistance, result);
    }

    public void getColliding(Bounds bounds, List<T> result)
    {
        result.Clear();
        root.GetColliding(bounds, result);
    }
}
