// Stand-in for the octree library: a node of a loose octree of objects stored with their bounds.
// A node keeps up to a set number of objects; past that it splits into eight children and each
// object moves to the child that wholly holds it. Queries test the objects' own bounds.
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoundsOctreeNode<T>
{
    public class OctreeObject
    {
        public T Obj;
        public Bounds Bounds;
    }

    readonly Vector3 center;
    readonly float baseLength;
    readonly float minSize;
    readonly float looseness;
    readonly int maxObjects;
    readonly Bounds bounds;
    readonly List<OctreeObject> objects = new List<OctreeObject>();
    BoundsOctreeNode<T>[] children;

    internal BoundsOctreeNode(float baseLength, float minSize, float looseness, Vector3 center, int maxObjects)
    {
        this.baseLength = baseLength;
        this.minSize = minSize;
        this.looseness = looseness;
        this.center = center;
        this.maxObjects = maxObjects;
        float side = baseLength * looseness;
        bounds = new Bounds(center, new Vector3(side, side, side));
    }

    public bool HasChildren => children != null;

    public Bounds GetBounds() => bounds;

    public IEnumerable<OctreeObject> getObjects() => objects;

    public IEnumerable<BoundsOctreeNode<T>> getChildren() => children ?? Array.Empty<BoundsOctreeNode<T>>();

    /// <summary>Adds the object here or below; one that does not fit inside this node stays here.</summary>
    internal void Add(T obj, Bounds objBounds)
    {
        // No check that objBounds lies inside this node: the library's node refuses such an object
        // and returns false, while this stub stores it here, which is how the root keeps objects
        // outside the tree.
        if (children == null)
        {
            if (objects.Count < maxObjects || baseLength / 2f < minSize)
            {
                objects.Add(new OctreeObject { Obj = obj, Bounds = objBounds });
                return;
            }
            split();
        }
        BoundsOctreeNode<T> child = children[bestFit(objBounds.center)];
        if (encloses(child.bounds, objBounds))
            child.Add(obj, objBounds);
        else
            objects.Add(new OctreeObject { Obj = obj, Bounds = objBounds });
    }

    void split()
    {
        float quarter = baseLength / 4f;
        children = new BoundsOctreeNode<T>[8];
        for (int i = 0; i < 8; i++)
        {
            var offset = new Vector3((i & 1) == 0 ? -quarter : quarter, (i & 2) == 0 ? -quarter : quarter, (i & 4) == 0 ? -quarter : quarter);
            children[i] = new BoundsOctreeNode<T>(baseLength / 2f, minSize, looseness, center + offset, maxObjects);
        }
        List<OctreeObject> old = new List<OctreeObject>(objects);
        objects.Clear();
        foreach (OctreeObject o in old)
            Add(o.Obj, o.Bounds);
    }

    int bestFit(Vector3 point) => (point.x <= center.x ? 0 : 1) + (point.y <= center.y ? 0 : 2) + (point.z <= center.z ? 0 : 4);

    static bool encloses(Bounds outer, Bounds inner) => outer.Contains(inner.min) && outer.Contains(inner.max);

    bool removeHere(T obj)
    {
        int index = objects.FindIndex(o => EqualityComparer<T>.Default.Equals(o.Obj, obj));
        if (index < 0)
            return false;
        objects.RemoveAt(index);
        return true;
    }

    /// <summary>Searches the whole subtree.</summary>
    internal bool Remove(T obj)
    {
        // Removal never merges children back into their parent, so a node that has split stays
        // split even when emptied, unlike the library, which merges children once their objects
        // fit under the limit again.
        if (removeHere(obj))
            return true;
        if (children != null)
            foreach (BoundsOctreeNode<T> child in children)
                if (child.Remove(obj))
                    return true;
        return false;
    }

    /// <summary>Searches only where an object with these bounds would have been put.</summary>
    internal bool Remove(T obj, Bounds objBounds)
    {
        if (removeHere(obj))
            return true;
        if (children == null)
            return false;
        BoundsOctreeNode<T> child = children[bestFit(objBounds.center)];
        return encloses(child.bounds, objBounds) && child.Remove(obj, objBounds);
    }

    internal void GetColliding(Bounds checkBounds, List<T> result)
    {
        foreach (OctreeObject o in objects)
            if (o.Bounds.Intersects(checkBounds))
                result.Add(o.Obj);
        if (children != null)
            foreach (BoundsOctreeNode<T> child in children)
                if (child.bounds.Intersects(checkBounds))
                    child.GetColliding(checkBounds, result);
    }

    internal void GetColliding(Ray ray, float maxDistance, List<T> result)
    {
        foreach (OctreeObject o in objects)
            if (o.Bounds.IntersectRay(ray, out float distance) && distance <= maxDistance)
                result.Add(o.Obj);
        if (children != null)
            foreach (BoundsOctreeNode<T> child in children)
                if (child.bounds.IntersectRay(ray, out float distance) && distance <= maxDistance)
                    child.GetColliding(ray, maxDistance, result);
    }

    /// <summary>Objects whose bounds touch any triangle (three points each) of the array.</summary>
    internal void GetColliding(Vector3[] triangles, List<T> result)
    {
        foreach (OctreeObject o in objects)
            if (touchesAny(o.Bounds, triangles))
                result.Add(o.Obj);
        if (children != null)
            foreach (BoundsOctreeNode<T> child in children)
                if (touchesAny(child.bounds, triangles))
                    child.GetColliding(triangles, result);
    }

    static bool touchesAny(Bounds box, Vector3[] triangles)
    {
        for (int i = 0; i + 2 < triangles.Length; i += 3)
            if (triangleTouches(box, triangles[i], triangles[i + 1], triangles[i + 2]))
                return true;
        return false;
    }

    /// <summary>Separating-axis test of a triangle against a box.</summary>
    static bool triangleTouches(Bounds box, Vector3 a, Vector3 b, Vector3 c)
    {
        Vector3 e = box.extents;
        a -= box.center;
        b -= box.center;
        c -= box.center;
        Vector3[] edges = { b - a, c - b, a - c };
        Vector3[] axes = { Vector3.right, Vector3.up, Vector3.forward };
        foreach (Vector3 axis in axes)
            if (separated(axis))
                return false;
        if (separated(Vector3.Cross(edges[0], edges[1])))
            return false;
        foreach (Vector3 edge in edges)
            foreach (Vector3 axis in axes)
                if (separated(Vector3.Cross(edge, axis)))
                    return false;
        return true;

        bool separated(Vector3 axis)
        {
            float p0 = Vector3.Dot(a, axis), p1 = Vector3.Dot(b, axis), p2 = Vector3.Dot(c, axis);
            float r = e.x * Math.Abs(axis.x) + e.y * Math.Abs(axis.y) + e.z * Math.Abs(axis.z);
            return Math.Max(p0, Math.Max(p1, p2)) < -r || Math.Min(p0, Math.Min(p1, p2)) > r;
        }
    }
}
