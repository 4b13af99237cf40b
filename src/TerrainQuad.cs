/*
 * Builds a two-triangle mesh that copies the terrain patch under the object's position, so
 * textures drape over the ground. `Awake` creates the dynamic mesh and hands it to the
 * `MeshFilter`. `Start` and `OnEnable` then call `project`, which rebuilds vertices, UVs and
 * normals. `project` hides the renderer when there is no patch. It skips the mesh upload when the
 * vertices match the cached array. `OnDestroy` frees the mesh, which this component owns.
 */
using UnityEngine;

/// <summary>
/// Quad that adapts to the terrain.
/// </summary>
public class TerrainQuad : MonoBehaviour
{
    /// <summary>
    /// The lift is added after converting to local space, so the object's scale scales it too.
    /// </summary>
    private const float offsetY = 0.01f;

    private Vector3[] vertices = new Vector3[6];
    private Vector2[] uvs = new Vector2[6];
    /// <summary>
    /// Six unshared vertices let each triangle carry its own flat normal and UVs.
    /// </summary>
    private int[] triangles = {0, 1, 2, 3, 4, 5};
    private Vector3[] normals = new Vector3[6];
    
    public Vector2 tiling = Vector2.one;

    /// <summary>
    /// Offset as percentage of the tiling. Meaning, a tiling of 2x and an offset of 1x would result in an offset of 0.5x in uv-space.
    /// </summary>
    public Vector2 offset;
    public Mesh mesh { get; private set; }
    public MeshFilter meshFilter { get; private set; }
    public MeshRenderer meshRenderer { get; private set; }

    protected virtual void Awake()
    {
        meshFilter = GetComponent<MeshFilter>();
        meshRenderer = GetComponent<MeshRenderer>();

        mesh = new Mesh();
        mesh.name = "TerrainQuad";
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        // Marks the mesh as dynamic because `project` may rewrite its vertices repeatedly.
        mesh.MarkDynamic();
        meshFilter.sharedMesh = mesh;
    }
    
    protected virtual void Start()
    {
        project();
    }
    
    protected virtual void OnEnable()
    {
        project();
    }
    
    /// <summary>
    /// Deforms the quad to match the terrain topology.
    /// </summary>
    public void project()
    {
        var park = GameController.Instance.park;
        var patch = park.getTerrain(transform.position);
        if (patch == null)
        {
            meshRenderer.enabled = false;
            return;
        }
        meshRenderer.enabled = true;

        var pos = transform.position;
        // The object drops to the patch's lowest height first, so the local-space vertices below
        // are measured from that point.
        pos.y = patch.getLowestHeight();
        transform.position = pos;

        Vector3 v0 = transform.InverseTransformPoint(patch.Triangles[0].vertex0) + Vector3.up * offsetY,
            v1 = transform.InverseTransformPoint(patch.Triangles[0].vertex1) + Vector3.up * offsetY,
            v2 = transform.InverseTransformPoint(patch.Triangles[0].vertex2) + Vector3.up * offsetY,
            v3 = transform.InverseTransformPoint(patch.Triangles[1].vertex0) + Vector3.up * offsetY,
            v4 = transform.InverseTransformPoint(patch.Triangles[1].vertex1) + Vector3.up * offsetY,
            v5 = transform.InverseTransformPoint(patch.Triangles[1].vertex2) + Vector3.up * offsetY;

        //don't update if no changes to prevent a feedback loop were an update is triggered on each frame
        if (v0 == vertices[0] && v1 == vertices[1] && v2 == vertices[2] && v3 == vertices[3] && v4 == vertices[4] && v5 == vertices[5])
            return;

        vertices[0] = v0;
        vertices[1] = v1;
        vertices[2] = v2;
        vertices[3] = v3;
        vertices[4] = v4;
        vertices[5] = v5;

        var tileFactor = new Vector2(1f / tiling.x, 1f / tiling.y);
        // With tiling 2 and offset 1, uvOffset is 0.5. A terrain UV of 0.25 then becomes (0.5 +
        // 0.25) × 2 = 1.5.
        var uvOffset = Vector2.Scale(offset, tileFactor);
        uvs[0] = Vector2.Scale(uvOffset + inverseTransformUV(patch.Triangles[0].uv0), tiling);
        uvs[1] = Vector2.Scale(uvOffset + inverseTransformUV(patch.Triangles[0].uv1), tiling);
        uvs[2] = Vector2.Scale(uvOffset + inverseTransformUV(patch.Triangles[0].uv2), tiling);
        uvs[3] = Vector2.Scale(uvOffset + inverseTransformUV(patch.Triangles[1].uv0), tiling);
        uvs[4] = Vector2.Scale(uvOffset + inverseTransformUV(patch.Triangles[1].uv1), tiling);
        uvs[5] = Vector2.Scale(uvOffset + inverseTransformUV(patch.Triangles[1].uv2), tiling);

        // Each vertex takes the negated normal of the terrain triangle it came from.
        normals[0] = -patch.Triangles[0].normal;
        normals[1] = -patch.Triangles[0].normal;
        normals[2] = -patch.Triangles[0].normal;
        normals[3] = -patch.Triangles[1].normal;
        normals[4] = -patch.Triangles[1].normal;
        normals[5] = -patch.Triangles[1].normal;

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.normals = normals;
        // Bounds are recalculated after moving the vertices; without this, culling would use the
        // old extent.
        mesh.RecalculateBounds();
    }

    protected virtual void OnDestroy()
    {
        Destroy(mesh);
    }
    
    /// <summary>
    /// Converts a terrain UV into the object's local frame around the patch centre 0.5. Only
    /// rotation and scale apply, not position. An unscaled, unrotated object returns the input
    /// unchanged. With X scale 2, u = 1 becomes 0.5, then 0.25, then 0.75.
    /// </summary>
    private Vector2 inverseTransformUV(Vector2 input)
    {
        var v = new Vector3(input.x, 0, input.y);
        v -= new Vector3(0.5f, 0, 0.5f);
        v = transform.InverseTransformVector(v);
        v += new Vector3(0.5f, 0, 0.5f);

        return new Vector2(v.x, v.z);
    }
}
