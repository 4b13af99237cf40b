/*
 * Finds routes through a waypoint graph with A* and caches them per waypoint set, start and goal.
 * findPath checks a three-level dictionary cache and, on a miss, runs a one-shot search object.
 * That object creates nodes lazily, pops the lowest f from a binary heap and follows parent links
 * back from the goal. The resulting list runs from the goal back to the start. cleanup trims the
 * start end of such a list against a person's position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PathfindingWaypoints : MonoBehaviour {
    private WaypointsCache pathCache = new WaypointsCache();
    private static PathfindingWaypoints __instance;

    /// <summary>
    /// The host GameObject is created on first access. OnDestroy clears the field, so a later
    /// access builds a new instance whose cache starts empty.
    /// </summary>
    public static PathfindingWaypoints Instance {
        get {
            if (__instance == null) {
                GameObject gameObject = new GameObject("PathfindingWaypoints");
                __instance = gameObject.AddComponent<PathfindingWaypoints>();
            }

            return __instance;
        }
    }

    private void OnDestroy() {
        __instance = null;
    }

    /// <summary>
    /// Returns a copy when caching, so callers may edit the list without altering the cached path.
    /// With cache false the fresh list is returned as is. A goal that is never reached gives an
    /// empty path, which is stored like any other.
    /// </summary>
    public List<Vector3> findPath(Waypoints waypoints, Waypoint from, Waypoint to, bool cache = true) {
        List<Vector3> path = cache ? pathCache.getFromCache(waypoints, from, to) : null;
        if (path == null) {
            PathfindingWaypointsInstance instance = new PathfindingWaypointsInstance(waypoints, from, to);
            instance.run();
            path = instance.path ?? new List<Vector3>();
            if (cache) {
                pathCache.addToCache(waypoints, from, to, path);
            } else {
                return path;
            }
        }

        return new List<Vector3>(path);
    }

    /// <summary>
    /// Walks back from the last point, which is the start end, and drops it while the next point is
    /// closer to the person. Example: points x = [10, 6, 0] with the person at x = 5: 0 is 25 away
    /// and 6 is 1 away, so 0 is removed; 10 is 25 away, which is not closer, so [10, 6] remains.
    /// The list is changed in place and returned.
    /// </summary>
    public static List<Vector3> cleanup(List<Vector3> path, Person person) {
        if (path.Count > 0) {
            Vector3 pathItem = path[path.Count - 1];
            float currentDistance = (person.currentPosition - pathItem).sqrMagnitude;
            for (int i = path.Count - 2; i >= 0; i--) {
                float otherDistance = (person.currentPosition - path[i]).sqrMagnitude;
                if (otherDistance >= currentDistance) {
                    break;
                }

                currentDistance = otherDistance;
                path.RemoveAt(i + 1);
            }
        }

        return path;
    }

    /// <summary>
    /// Nested dictionaries keyed first by waypoint set, then start, then goal. Inner levels are
    /// created on first add.
    /// </summary>
    private class WaypointsCache {
        private Dictionary<Waypoints, FromWaypointCache> waypointsCache = new Dictionary<Waypoints, FromWaypointCache>();

        public List<Vector3> getFromCache(Waypoints waypoints, Waypoint from, Waypoint to) {
            waypointsCache.TryGetValue(waypoints, out var fromCache);
            return fromCache?.getFromCache(from, to);
        }

        public void addToCache(Waypoints waypoints, Waypoint from, Waypoint to, List<Vector3> path) {
            waypointsCache.TryGetValue(waypoints, out var fromCache);
            if (fromCache == null) {
                fromCache = new FromWaypointCache();
                waypointsCache.Add(waypoints, fromCache);
            }

            fromCache.addToCache(from, to, path);
        }
    }

    private class FromWaypointCache {
        private Dictionary<Waypoint, ToWaypointCache> waypointsCache = new Dictionary<Waypoint, ToWaypointCache>();

        public List<Vector3> getFromCache(Waypoint from, Waypoint to) {
            waypointsCache.TryGetValue(from, out var toCache);
            return toCache?.getFromCache(to);
        }

        public void addToCache(Waypoint from, Waypoint to, List<Vector3> path) {
            waypointsCache.TryGetValue(from, out var toCache);
            if (toCache == null) {
                toCache = new ToWaypointCache();
                waypointsCache.Add(from, toCache);
            }

            toCache.addToCache(to, path);
        }
    }

    private class ToWaypointCache {
        private Dictionary<Waypoint, List<Vector3>> waypointsCache = new Dictionary<Waypoint, List<Vector3>>();

        public List<Vector3> getFromCache(Waypoint to) {
            waypointsCache.TryGetValue(to, out var path);
            return path;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate goal. findPath only adds after a lookup for the
        /// same key has missed.
        /// </summary>
        public void addToCache(Waypoint to, List<Vector3> path) {
            waypointsCache.Add(to, path);
        }
    }


    private class PathfindingWaypointsInstance {
        private Waypoints waypoints;
        private Waypoint from;
        private Waypoint to;

        private Dictionary<Waypoint, PathNode> pathNodes = new Dictionary<Waypoint, PathNode>();

        private PathNode startNode;
        private PathNode targetNode;

        public List<Vector3> path;

        public PathfindingWaypointsInstance(Waypoints waypoints, Waypoint from, Waypoint to) {
            this.waypoints = waypoints;
            this.from = from;
            this.to = to;
        }

        /// <summary>
        /// The start gets f 0 and keeps the default g of 0. A popped node is no longer open.
        /// Reaching the target builds the path, and an emptied heap returns with path still null.
        /// </summary>
        public void run() {
            startNode = this.getNodeFor(this.from);
            targetNode = this.getNodeFor(this.to);
            startNode.f = 0.0f;
            BinaryHeap<PathNode> openNodes = new BinaryHeap<PathNode>(50, new Comparer());
            List<PathNode> closedNodes = new List<PathNode>(50);
            openNodes.Insert(startNode);
            while (openNodes.Count > 0) {
                var expandedNode = openNodes.ExtractMin();
                expandedNode.isOpen = false;
                if (expandedNode.Equals(targetNode)) {
                    this.path = this.reconstructPath(expandedNode, this.startNode, new List<Vector3>(20));
                    return;
                }

                this.expandNode(expandedNode, targetNode, openNodes, closedNodes);
            }
        }

        /// <summary>
        /// One PathNode per waypoint for the whole search, so every route that reaches a waypoint
        /// shares its scores, parent and flags.
        /// </summary>
        private PathNode getNodeFor(Waypoint waypoint) {
            if (!this.pathNodes.ContainsKey(waypoint)) {
                PathNode pathNode = new PathNode {
                    waypoint = waypoint
                };
                this.pathNodes[waypoint] = pathNode;
            }

            return this.pathNodes[waypoint];
        }

        private void expandNode(PathNode expandedNode, PathNode targetNode, BinaryHeap<PathNode> openNodes, List<PathNode> closedNodes) {
            expandedNode.expanded = true;
            closedNodes.Add(expandedNode);
            List<PathNode> reachableNodes = this.getReachableNodes(expandedNode);
            for (int index = 0; index < reachableNodes.Count; ++index) {
                PathNode pathNode = reachableNodes[index];
                // dist is the neighbor's straight-line distance to the goal, not the edge length.
                // It is halved when both ends are outer waypoints and feeds both g (scaled by
                // costs) and h.
                var dist = (pathNode.waypoint.localPosition - targetNode.waypoint.localPosition).magnitude;
                if (!pathNode.expanded) {
                    if (pathNode.waypoint.isOuter && expandedNode.waypoint.isOuter) {
                        dist *= 0.5f;
                    }

                    var g = dist * pathNode.costs + expandedNode.g;
                    var h = dist;
                    var f = g + h;
                    var isOpen = pathNode.isOpen;
                    // A new node is always taken. An open node takes the new parent and scores
                    // when f does not get worse, and a node is inserted into the heap only the
                    // first time.
                    if ((!isOpen || f <= pathNode.f)) {
                        pathNode.parentNode = expandedNode;
                        pathNode.g = g;
                        pathNode.f = f;
                        if (!isOpen) {
                            pathNode.isOpen = true;
                            openNodes.Insert(pathNode);
                        }
                    }
                }
            }
        }

        private List<PathNode> getReachableNodes(PathNode expandedNode) {
            List<PathNode> reachableNodes = new List<PathNode>();
            // connectedTo holds indices into waypoints.waypoints.
            List<int> connectedToNodes = expandedNode.waypoint.connectedTo;
            for (int i = 0; i < connectedToNodes.Count; i++) {
                PathNode pathNode = getNodeFor(waypoints.waypoints[connectedToNodes[i]]);
                reachableNodes.Add(pathNode);
            }

            return reachableNodes;
        }

        /// <summary>
        /// Adds world positions from the goal back through the parents and stops after the start
        /// has been added. If from equals to, the path is that single point.
        /// </summary>
        private List<Vector3> reconstructPath(PathNode pathNode, PathNode startNode, List<Vector3> path) {
            PathNode prevNode = null;
            do {
                prevNode = pathNode;
                path.Add(pathNode.waypoint.getWorldPosition(waypoints.cachedTransform));
                pathNode = pathNode.parentNode;
            } while (!startNode.Equals(prevNode));

            return path;
        }

        private class PathNode {
            public float f;
            public float g;
            public float costs = 1;
            public bool expanded;
            public bool isOpen;
            public Waypoint waypoint;
            public PathNode parentNode;
        }

        /// <summary>
        /// Ordering by f makes ExtractMin return the node with the lowest f.
        /// </summary>
        private class Comparer : IComparer<PathNode> {
            public int Compare(PathNode x, PathNode y) {
                return x.f.CompareTo(y.f);
            }
        }
    }
}
