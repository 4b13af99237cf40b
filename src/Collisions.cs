using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * A collision system for colliding geometry with raycasts and bounding boxes. The octree holding static geometry is sized to cover the park.
 * There are two distinct sets of objects the system tracks:
 *
 * 1: Static world geometry - stored in an octree for fast raycasting and for finding the nearby objects that collide with a given bounding box.
 *
 * 2: Dynamically spawned objects - kept in a list that is iterated in full. For selection raycasts, objects which are not visible are skipped.
 */

public class Collisions
{
    /// <summary>
    /// Single instance. It is set by setup() and cleared by cleanup(), so it is null before setup
    /// and after cleanup.
    /// </summary>
    private static Collisions __instance = null;

    public static Collisions Instance
    {
        get { return __instance; }
    }

    private List<BoundingVolume> dynamicBoundingVolumes = new List<BoundingVolume>();
    /// <summary>
    /// Shared buffer for the octree results of every query. A query must not start while another is
    /// still looping over it.
    /// </summary>
    private List<BoundingVolume> queryList = new List<BoundingVolume>(20);
    public BoundsOctree<BoundingVolume> octree;
    /// <summary>
    /// Shared dedup set for the GameObject overloads of getColliding. It is cleared at the start of
    /// each call.
    /// </summary>
    private HashSet<GameObject> resultHashSet = new HashSet<GameObject>();

    public static void cleanup()
    {
        if (__instance != null)
        {
            __instance.doCleanup();
            __instance = null;
        }
    }

    public static void setup()
    {
        // Replaces any existing instance without calling cleanup. The constructor needs
        // GameController.Instance.park to exist already.
        __instance = new Collisions();
    }

    private Collisions()
    {
        //Iterate to determine the nearest power of two greater than or equal to the park size
        //This will be the size of the side of the park
        var park = GameController.Instance.park;
        int maxSize = park.xSize,
            ySize = park.ySize,
            zSize = park.zSize;
        var parkSide = Mathf.Max(maxSize,ySize,zSize);
        // The side starts at 2 and doubles until it covers the largest park dimension. For a
        // 100x20x60 park, parkSide is 100 and initSize is 128.
        int initSize = 2;
        while (initSize < parkSide)
            initSize *= 2;
        // Floors half of each size. A 7-wide axis gives 3, and the 100x20x60 park is centred at
        // (50,10,30).
        var parkCenter = new Vector3(
            Mathf.FloorToInt(maxSize/2f),
            Mathf.FloorToInt(ySize/2f),
            Mathf.FloorToInt(zSize/2f)
        );
        octree = new BoundsOctree<BoundingVolume>(
            initSize,
            parkCenter,
            1, 
            1
        );
    }
    
    /**
    * Adds a BoundingVolume to the global geometry list.
    */
    public void addBoundingVolume(BoundingVolume boundingVolume)
    {
        //Add static geometry
        if (boundingVolume.isStatic)
        {
            // Only static volumes go into the octree. Dynamic ones are kept in the list and are
            // never seen by the octree-based checks.
            octree.Add(boundingVolume,boundingVolume.getBounds());
        }
        //Add dynamic geometry
        else dynamicBoundingVolumes.Add(boundingVolume);
    }

    /**
     * Removes a BoundingVolume from the global geometry list.
     */
    public void removeBoundingVolume(BoundingVolume boundingVolume)
    {
        // isStatic must be the same as when the volume was added, or it is removed from the wrong
        // container.
        if (boundingVolume.isStatic)
        {
            octree.Remove(boundingVolume);
        }
        else dynamicBoundingVolumes.Remove(boundingVolume);
    }

    private void doCleanup()
    {
        __instance = null;
    }

    /**
    * Checks for the nearest collision between a ray and any object.
    */
    public GameObject check(Ray ray, BoundingVolume.Layers mask, Transform exception = null,
        float maxDistance = float.MaxValue)
    {
        GameObject closestCollidedObject = null;
        var closestDistance = float.MaxValue;
        // The octree narrows the search to volumes whose boxes the ray crosses. collides() then
        // gives the exact hit distance.
        octree.GetColliding(queryList, ray, maxDistance);
        for (int i = 0; i < queryList.Count; i++)
        {
            var boundingVolume = queryList[i];
            // Unity reports destroyed objects as false, so stale entries are dropped from the
            // octree as they are found.
            if(!boundingVolume)
            {
                octree.Remove(boundingVolume,boundingVolume.getBounds());
                continue;
            }
            if (!boundingVolume.hasMask(mask))
                continue;
            //Skip previews
            if (boundingVolume.serializedMonoBehaviour && boundingVolume.serializedMonoBehaviour.isPreview)
                continue;
            //Skip if we have an exception
            if(exception && boundingVolume.transform.IsChildOf(exception))
                continue;
            //Retrieve the distance to the object to determine which one is closest
            float collisionDistance;
            // The strict comparison keeps the first of several hits at the same distance.
            if (!boundingVolume.collides(ray,maxDistance,out collisionDistance) || collisionDistance >= closestDistance)
                continue;
            closestDistance = collisionDistance;
            closestCollidedObject = boundingVolume.gameObject;
        }
        return closestCollidedObject;
    }

    /**
     * Checks for a collision between a bounding box and any object.
     */
    public GameObject check(Bounds bounds, BoundingVolume.Layers mask, Vector3 positionOffset = default(Vector3))
    {
        // Only the local copy is shifted, so the caller's bounds are left unchanged.
        bounds.center += positionOffset;
        octree.GetColliding(queryList, bounds);
        for (int i = 0; i < queryList.Count; i++)
        {
            var boundingVolume = queryList[i];
            if(!boundingVolume)
            {
                octree.Remove(boundingVolume,boundingVolume.getBounds());
                continue;
            }
            if (!boundingVolume.hasMask(mask))
                continue;
            //Skip previews
            if (boundingVolume.serializedMonoBehaviour && boundingVolume.serializedMonoBehaviour.isPreview)
                continue;
            // Returns the first colliding object in octree order, not the nearest one.
            if (boundingVolume.collides(bounds))
                return boundingVolume.gameObject;
        }
        return null;
    }
    
    /**
     * Checks for a collision between a bounding volume and any object.
     */
    public GameObject check(BoundingVolume checkedBoundingVolume, BoundingVolume.Layers mask)
    {
        octree.GetColliding(queryList, checkedBoundingVolume.getBounds());
        for (int i = 0; i < queryList.Count; i++)
        {
            var boundingVolume = queryList[i];
            if(!boundingVolume)
            {
                octree.Remove(boundingVolume,boundingVolume.getBounds());
                continue;
            }
            if (!boundingVolume.hasMask(mask))
                continue;
            //Skip previews
            if (boundingVolume.serializedMonoBehaviour && boundingVolume.serializedMonoBehaviour.isPreview)
                continue;
            // IsChildOf is also true for the same transform, so the checked volume never reports
            // itself or any of its ancestors.
            if (!checkedBoundingVolume.transform.IsChildOf(boundingVolume.transform) && boundingVolume.collides(checkedBoundingVolume))
                return boundingVolume.gameObject;
        }
        return null;
    }

    /**
    * Clears given list of objects and fills it with objects whose bounding volumes collide with the given bounding volume.
    */
    public void getColliding(List<GameObject> resultList, BoundingVolume checkedBoundingVolume, BoundingVolume.Layers mask)
    {
        resultList.Clear();
        resultHashSet.Clear();
        octree.GetColliding(queryList, checkedBoundingVolume.getBounds());
        for (int i = 0; i < queryList.Count; i++)
        {
            var boundingVolume = queryList[i];
            if(!boundingVolume)
            {
                octree.Remove(boundingVolume,boundingVolume.getBounds());
                continue;
            }
            if (!boundingVolume.hasMask(mask))
                continue;
            // Each GameObject is added once. Its volumes are tested until one of them collides.
            if(resultHashSet.Contains(boundingVolume.gameObject))
                continue;
            //Skip previews
            if (boundingVolume.serializedMonoBehaviour && boundingVolume.serializedMonoBehaviour.isPreview)
                continue;
            if (!checkedBoundingVolume.transform.IsChildOf(boundingVolume.transform) && boundingVolume.collides(checkedBoundingVolume) && resultHashSet.Add(boundingVolume.gameObject))
                resultList.Add(boundingVolume.gameObject);
        }
    }
    
    /**
    * Clears given list of objects and fills it with objects whose bounding volumes collide with the given bounding box.
    */
    public void getColliding(List<GameObject> resultList, Bounds bounds, BoundingVolume.Layers mask)
    {
        resultList.Clear();
        resultHashSet.Clear();
        octree.GetColliding(queryList, bounds);
        for (int i = 0; i < queryList.Count; i++)
        {
            var boundingVolume = queryList[i];
            if(!boundingVolume)
            {
                octree.Remove(boundingVolume,boundingVolume.getBounds());
                continue;
            }
            if (!boundingVolume.hasMask(mask))
                continue;
            if(resultHashSet.Contains(boundingVolume.gameObject))
                continue;
            //Skip previews
            if (boundingVolume.serializedMonoBehaviour && boundingVolume.serializedMonoBehaviour.isPreview)
                continue;
            if (boundingVolume.collides(bounds) && resultHashSet.Add(boundingVolume.gameObject))
                resultList.Add(boundingVolume.gameObject);
        }
    }
    
    /**
    * Clears given list of bounding volumes and fills it with bounding volumes that collide with the given bounding box.
    */
    public void getColliding(List<BoundingVolume> resultList, Bounds bounds, BoundingVolume.Layers mask)
    {
        // Unlike the GameObject overloads, this one does not dedup, so one object can appear once
        // per colliding volume.
        resultList.Clear();
        octree.GetColliding(queryList, bounds);
        for (int i = 0; i < queryList.Count; i++)
        {
            var boundingVolume = queryList[i];
            if(!boundingVolume)
            {
                octree.Remove(boundingVolume,boundingVolume.getBounds());
                continue;
            }
            if (!boundingVolume.hasMask(mask))
                continue;
            //Skip previews
            if (boundingVolume.serializedMonoBehaviour && boundingVolume.serializedMonoBehaviour.isPreview)
                continue;
            if (boundingVolume.collides(bounds))
                resultList.Add(boundingVolume);
        }
    }

    /**
    * Clears given list of objects and fills it with objects whose bounding volumes collide with the given triangles.
    */
    public void getColliding(List<GameObject> resultList, Vector3[] triangles, BoundingVolume.Layers mask)
    {
        resultList.Clear();
        resultHashSet.Clear();
        // No per-volume collides() test follows. Every octree result that passes the mask and
        // preview filters counts as a hit.
        octree.GetColliding(queryList,ref triangles);
        for (int i = 0; i < queryList.Count; i++)
        {
            var boundingVolume = queryList[i];
            if(!boundingVolume)
            {
                octree.Remove(boundingVolume,boundingVolume.getBounds());
                continue;
            }
            if (!boundingVolume.hasMask(mask))
                continue;
            //Skip previews
            if (boundingVolume.serializedMonoBehaviour && boundingVolume.serializedMonoBehaviour.isPreview)
                continue;
            if(resultHashSet.Add(boundingVolume.gameObject))
                resultList.Add(boundingVolume.gameObject);
        }
    }
    
    /**
     * Clears given list of objects and fills it with objects whose bounding volumes collide with the given bounding volume.
     */
    public void getColliding(List<GameObject> resultList, BoundingVolume checkedBoundingVolume, BoundingVolume.Layers mask, Vector3 position,
        Quaternion rotation, Vector3 scale)
    {
        // This moves the caller's volume for good. It is not restored after the query.
        checkedBoundingVolume.setPosition(position, rotation, scale);
        getColliding(resultList, checkedBoundingVolume, mask);
    }

    /**
    * Retrieves the bounding box of an object that the given point is inside of. If the given point is not inside of a bounding volume, null is returned.
    */
    public Bounds? getBoundingBoxThisPointIsIn(Vector3 point, BoundingVolume.Layers mask)
    {
        // Only dynamic volumes are searched. The first match in list order wins, whether or not it
        // is the smallest.
        foreach (var boundingVolume in dynamicBoundingVolumes)
        {
            if (!boundingVolume.hasMask(mask))
                continue;
            if(!boundingVolume.getBounds().Contains(point))
                continue;
            return boundingVolume.getBounds();
        }
        return null;
    }

    /**
     * Performs a raycast on all currently visible selectable bounding volumes. Returns the nearest selectable in the ray path and the distance to the object that was hit.
     */
    public GameObject checkSelectables(Ray ray, out float distance)
    {
        //Only considered currently visible objects
        Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
        var mask = BoundingVolume.Layers.Selectable;
        GameObject closestObject = null;
        distance = float.MaxValue;
        
        foreach (var selectableBoundingVolume in dynamicBoundingVolumes)
        {
            if (!selectableBoundingVolume.hasMask(mask))
                continue;
            if (!selectableBoundingVolume.isStatic)
            {
                // The volume is synced to the object's current transform, so moving objects are
                // tested where they are now.
                selectableBoundingVolume.setPosition(selectableBoundingVolume.gameObject.transform.position, selectableBoundingVolume.gameObject.transform.rotation, selectableBoundingVolume.gameObject.transform.lossyScale);
            }
            float collisionDistance;
            // The visibility test comes first, so off-screen volumes skip the ray test. When
            // nothing is hit, distance stays float.MaxValue and null is returned.
            if (!selectableBoundingVolume.isVisible(frustumPlanes) || !selectableBoundingVolume.collides(ray, out collisionDistance) || collisionDistance >= distance)
                continue;
            distance = collisionDistance;
            closestObject = selectableBoundingVolume.gameObject;
        }
        
        return closestObject;
    }
}
