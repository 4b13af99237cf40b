/*
 * Stores navigation waypoints as positions local to an object, with flags and integer connection
 * lists, and finds the one nearest to a world point. Waypoints registers with ObjectEventManager
 * in Awake. On eventStart it syncs a CachedTransform, which the nearest-waypoint search can use
 * instead of the live Transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class Waypoint
{
    public bool isOuter;
    public bool isRabbitHoleGoal;
    public Vector3 localPosition;

    public Vector3 getWorldPosition(Transform pivot)
    {
        // The local position follows the pivot's position, rotation and scale.
        return pivot.TransformPoint(localPosition);
    }

    public Vector3 getWorldPosition(CachedTransform pivot)
    {
        return pivot.TransformPoint(localPosition);
    }

    public List<int> connectedTo = new List<int>();
}

[Serializable]
[DisallowMultipleComponent]
public class Waypoints : MonoBehaviour, IStartEvent, IEventedObject
{
    public CachedTransform cachedTransform { get; private set; }
    public List<Waypoint> waypoints = new List<Waypoint>();

    private void Awake()
    {
        // Created before registering, because eventStart reads it.
        cachedTransform = new CachedTransform(transform);

        ObjectEventManager.add(this);
    }

    public void eventStart()
    {
        cachedTransform.syncRead(false);
    }

    public Waypoint getClosestWaypointTo(Vector3 position, bool useCachedTransform = false)
    {
        // Returns null when the list is empty. On equal distances the first waypoint in the list
        // wins, because the comparison is strict.
        float shortestDistance = float.MaxValue;
        Waypoint closestWaypoint = null;
        foreach (var waypoint in waypoints)
        {
            Vector3 waypointPosition;
            if (useCachedTransform)
            {
                // Uses the transform state last synced into cachedTransform rather than the live
                // one.
                waypointPosition = waypoint.getWorldPosition(cachedTransform);
            }
            else
            {
                waypointPosition = waypoint.getWorldPosition(transform);
            }

            var diff = waypointPosition - position;
            // Squared distance is compared instead of distance; it skips the square root and gives
            // the same ordering.
            var distance = diff.sqrMagnitude;
            if (distance < shortestDistance)
            {
                shortestDistance = distance;
                closestWaypoint = waypoint;
            }
        }

        return closestWaypoint;
    }
}
