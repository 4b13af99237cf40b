// Stand-in for the engine's navigation: navigation data and agents keep their settings; no navigation mesh is
// built, so paths are never found and agents stay where they are. Collecting build sources hands over the colliders'
// meshes, for the game's own navigation mesh builder.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshBuildSourceShape { Mesh = 0, Terrain = 1, Box = 2, Sphere = 3, Capsule = 4, ModifierBox = 5 }
    public enum NavMeshCollectGeometry { RenderMeshes, PhysicsColliders }
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public class NavMeshData : Object
    {
        public Bounds sourceBounds { get; internal set; }
    }

    public struct NavMeshDataInstance
    {
        public bool valid { get; internal set; }
        public Object owner { get; set; }
    }

    public struct NavMeshBuildSettings
    {
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
    }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public Vector3 size { get; set; }
        public NavMeshBuildSourceShape shape { get; set; }
        public int area { get; set; }
        public Object sourceObject { get; set; }
    }

    public struct NavMeshBuildMarkup
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
        public Transform root { get; set; }
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public void ClearCorners() => corners = new Vector3[0];
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        static readonly List<string> areas = new List<string> { "Walkable", "Not Walkable", "Jump" };

        public static NavMeshDataInstance AddNavMeshData(NavMeshData data) => new NavMeshDataInstance { valid = data != null };
        public static NavMeshDataInstance AddNavMeshData(NavMeshData data, Vector3 position, Quaternion rotation) => AddNavMeshData(data);
        public static void RemoveAllNavMeshData() { }
        /// <summary>
        /// Never finds a path: the corners are emptied and failure is reported, where Unity
        /// searches the loaded navigation mesh.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.ClearCorners();
            path.status = NavMeshPathStatus.PathInvalid;
            return false;
        }
        // Area names get indices in the order they are first asked for, after the built-in ones.
        public static int GetAreaFromName(string areaName)
        {
            lock (areas)
            {
                // An unknown name is added and given the next index here; Unity returns -1 for a
                // name that is not a defined area.
                int i = areas.IndexOf(areaName);
                if (i < 0) { areas.Add(areaName); i = areas.Count - 1; }
                return i;
            }
        }
    }

    public static class NavMeshBuilder
    {
        // Gathers the meshes of the enabled mesh colliders on the included layers that reach into the bounds, each with
        // its object's place and the area of the markup whose root it lies under.
        public static void CollectSources(Bounds includedWorldBounds, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea, List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results)
        {
            results.Clear();
            // The geometry argument is ignored and only mesh colliders are read; Unity takes
            // render meshes for RenderMeshes and every collider shape for PhysicsColliders.
            foreach (MeshCollider collider in Object.FindObjectsOfType<MeshCollider>())
            {
                Mesh mesh = collider.sharedMesh;
                if (!collider.enabled || mesh == null || mesh.vertexCount == 0 || (includedLayerMask & (1 << collider.gameObject.layer)) == 0)
                    continue;
                Matrix4x4 transform = collider.transform.localToWorldMatrix;
                Bounds bounds = new Bounds(transform.MultiplyPoint(mesh.vertices[0]), Vector3.zero);
                foreach (Vector3 vertex in mesh.vertices)
                    bounds.Encapsulate(transform.MultiplyPoint(vertex));
                if (!bounds.Intersects(includedWorldBounds))
                    continue;
                int area = defaultArea;
                foreach (NavMeshBuildMarkup markup in markups)
                {
                    if (markup.overrideArea && markup.root != null && collider.transform.IsChildOf(markup.root))
                        area = markup.area;
                }
                results.Add(new NavMeshBuildSource { shape = NavMeshBuildSourceShape.Mesh, sourceObject = mesh, transform = transform, area = area });
            }
        }

        /// <summary>
        /// Collects nothing, where Unity gathers the sources under the root.
        /// </summary>
        public static void CollectSources(Transform root, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea, List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results) => results.Clear();
        public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds, Vector3 position, Quaternion rotation) => new NavMeshData { sourceBounds = localBounds };
        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            data.sourceBounds = localBounds;
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public Vector3 destination { get; set; }
        public bool autoTraverseOffMeshLink { get; set; } = true;
        public bool autoRepath { get; set; } = true;
        public bool isOnNavMesh => false;

        /// <summary>
        /// Reports failure after storing the target, where Unity returns true once the path request
        /// is accepted.
        /// </summary>
        public bool SetDestination(Vector3 target) { destination = target; return false; }
    }
}
