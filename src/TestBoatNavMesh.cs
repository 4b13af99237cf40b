/*
 * Test behaviour that builds a runtime NavMesh over a 20-unit cube around this object from park
 * colliders and render meshes. A left click on the horizontal plane through the object sends the
 * child agent there, and the computed path is drawn in yellow. A button rebuilds the same NavMesh
 * data in place from freshly collected sources.
 */
using UnityEngine;
using UnityEngine.AI;

public class TestBoatNavMesh : MonoBehaviour
{
    private NavMeshData navMeshData;
    private NavMeshDataInstance navMeshDataInstance;
    private Bounds bounds;

    private GameObject boat;
    private NavMeshAgent agent;
    private NavMeshPath path;

    private void Start()
    {
        agent = GetComponentInChildren<NavMeshAgent>();
        boat = transform.GetChild(0).gameObject;
        path = new NavMeshPath();

        // Centred on the origin because the build takes the bounds relative to the position and
        // rotation passed with them.
        this.bounds = new Bounds(Vector3.zero, Vector3.one * 20f);
        
        var settings = new NavMeshBuildSettings();
        settings.agentHeight = 0.8f;
        settings.agentRadius = 0.5f;
        this.navMeshData = NavMeshBuilder.BuildNavMeshData(settings, this.collectSources(), this.bounds,
            this.transform.position, this.transform.rotation);
        this.navMeshDataInstance = NavMesh.AddNavMeshData(this.navMeshData, this.transform.position, this.transform.rotation);
        this.navMeshDataInstance.owner = this;
    }

    private void Update()
    {
        // Handle input
        if (Input.GetMouseButtonDown(0))
        {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            var plane = new Plane(Vector3.up, this.transform.position);
            float distance;

            if (plane.Raycast(ray, out distance))
            {
                agent.SetDestination(ray.GetPoint(distance));
                // A second path from the boat's position is computed just for drawing; area mask
                // -1 allows every area.
                NavMesh.CalculatePath(boat.transform.position, ray.GetPoint(distance), -1, path);
            }
        }

        // Redrawn every frame, so the last path stays visible until the next click.
        if (this.path != null && path.corners.Length > 0)
        {
            // Display path
            for (int i = 0; i < path.corners.Length - 1; i++)
            {
                Debug.DrawLine(path.corners[i], path.corners[i + 1], Color.yellow);
            }
        }
    }

    private void OnGUI()
    {
        if (GUILayout.Button("Rebuild navmesh"))
        {
            var settings = new NavMeshBuildSettings();
            settings.agentHeight = 0.8f;
            settings.agentRadius = 0.5f;
            NavMeshBuilder.UpdateNavMeshData(this.navMeshData, settings, this.collectSources(), this.bounds);
        }
    }

    private System.Collections.Generic.List<NavMeshBuildSource> collectSources()
    {
        var sources = new System.Collections.Generic.List<NavMeshBuildSource>();
        var newSources = new System.Collections.Generic.List<NavMeshBuildSource>();
        var bounds = this.bounds;
        // This copy is centred on the object in world space for collection, while the field keeps
        // the origin-centred bounds that the build uses.
        bounds.center = this.transform.position;
        var markups = new System.Collections.Generic.List<NavMeshBuildMarkup>();
        var markup = new NavMeshBuildMarkup();
        markup.area = 1;
        markup.overrideArea = true;
        markup.root = GameController.Instance.park.landChunksParent.transform;
        markups.Add(markup);
        // The markup overrides the area to 1 for objects under the park's land chunk parent.
        NavMeshBuilder.CollectSources(bounds, 1 << 12, NavMeshCollectGeometry.PhysicsColliders, 0,
            markups, sources);
        markup.root = GameController.Instance.park.transform;
        // Render meshes on layers 15 and then 9 are collected and appended.
        NavMeshBuilder.CollectSources(bounds, 1 << 15,
            NavMeshCollectGeometry.RenderMeshes, 0, markups,
            newSources);
        sources.AddRange(newSources);
        NavMeshBuilder.CollectSources(bounds, 1 << 9,
            NavMeshCollectGeometry.RenderMeshes, 0, markups,
            newSources);
        sources.AddRange(newSources);
            
        var source = new NavMeshBuildSource();
        source.transform = this.transform.localToWorldMatrix;
        source.shape = NavMeshBuildSourceShape.Box;
        // A flat 20 by 20 box at this object's transform is added on every call, whatever geometry
        // was collected.
        source.size = new Vector3(20f, 0f, 20f);
        sources.Add(source);
        return sources;
    }
}
