/*
 * Builds and shows the water surface mesh for a set of land patches, and manages rain particles on
 * it. Patches are added or removed at any time, and each change only sets a flag. Update then
 * rebuilds the mesh at most once per frame through render. render makes one flat quad per patch,
 * plus a vertical skirt where the patch lies on the park border, and groups triangles into one
 * submesh per material. Rain events, visibility callbacks and each rebuild all go through
 * updateRainParticles, which attaches or detaches particles.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class WaterChunk : MonoBehaviour
{
    /// <summary>
    /// Supplies the colours written by setWaterColors, while per-patch materials come from each
    /// patch's own WaterBody.
    /// </summary>
    [System.NonSerialized] public WaterBody waterBody;

    private Mesh waterMesh;
    private MeshFilter meshFilter;
    private MeshCollider meshCollider;
    private Renderer meshRenderer;
    /// <summary>
    /// Dirty flag, so many patch changes in one frame cause only one rebuild.
    /// </summary>
    private bool requiresUpdate = false;
    private bool hasParticlesAttached = false;

    private MaterialPropertyBlock materialPropertyBlock;

    private void Awake()
    {
        meshRenderer = GetComponent<Renderer>();
        meshCollider = gameObject.GetComponent<MeshCollider>();
        meshFilter = gameObject.GetComponent<MeshFilter>();

        waterMesh = new Mesh();
        waterMesh.name = "WaterChunkMesh";
        // The mesh is assigned once here and kept; render refills this same instance.
        meshFilter.sharedMesh = waterMesh;
        // Stays hidden until render produces at least one vertex.
        meshRenderer.enabled = false;

        materialPropertyBlock = new MaterialPropertyBlock();

        // Both subscriptions are removed in OnDestroy, except when the game is quitting.
        EventManager.Instance.OnRainingChanged += onRainingChanged;
        GameController.Instance.park.OnUndergroundModeEnabledChanged += onUndergroundModeChanged;
    }

    private void OnDestroy()
    {
        if (waterMesh != null)
        {
            // The mesh was created in Awake, so this component destroys it itself.
            Destroy(waterMesh);
            waterMesh = null;
        }

        // Skips particle and event cleanup while quitting, when the singletons may already be
        // gone.
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }

        detachRainParticles();

        EventManager.Instance.OnRainingChanged -= onRainingChanged;
        GameController.Instance.park.OnUndergroundModeEnabledChanged -= onUndergroundModeChanged;
    }

    public void addLandPatch(LandPatch landPatch)
    {
        // Sets the flag even if the patch is already in the set, which causes a harmless extra
        // rebuild.
        landPatches.Add(landPatch);

        requiresUpdate = true;
    }

    public void removeLandPatch(LandPatch landPatch)
    {
        // Only a patch that was actually present marks the mesh dirty.
        if (landPatches.Remove(landPatch))
        {
            requiresUpdate = true;
        }
    }

    private void Update()
    {
        if (requiresUpdate)
        {
            // The flag is cleared before rendering, so a patch added during render still triggers
            // the next rebuild.
            requiresUpdate = false;
            render();
        }
    }

    /// <summary>
    /// Scratch buffers reused by every rebuild to avoid allocations; render clears them at its end.
    /// </summary>
    private List<Vector3> vertices = new List<Vector3>(256);
    private List<Vector3> normals = new List<Vector3>(256);
    private List<Vector2> uv = new List<Vector2>(256);
    /// <summary>
    /// Collects triangle indices per material, so that each distinct material becomes one submesh.
    /// </summary>
    private LandChunk.MaterialManager materialManager = new LandChunk.MaterialManager();
    private HashSet<LandPatch> landPatches = new HashSet<LandPatch>();

    private void render()
    {
        foreach (LandPatch patch in landPatches)
        {
            // Indices are offsets from this patch's first vertex. For example, the third patch
            // starts at 8, so its triangles are (8,10,9) and (8,11,10).
            int currentVertexIndex = vertices.Count;

            // Sits slightly below the patch's water height.
            float height = patch.WaterHeight - 0.05f;

            vertices.Add(new Vector3(patch.x, height, patch.z));
            vertices.Add(new Vector3(patch.x + 1, height, patch.z));
            vertices.Add(new Vector3(patch.x + 1, height, patch.z + 1));
            vertices.Add(new Vector3(patch.x, height, patch.z + 1));

            normals.Add(Vector3.up);
            normals.Add(Vector3.up);
            normals.Add(Vector3.up);
            normals.Add(Vector3.up);

            uv.Add(new Vector2(0, 0));
            uv.Add(new Vector2(1, 0));
            uv.Add(new Vector2(1, 1));
            uv.Add(new Vector2(0, 1));

            Material material = patch.WaterBody.getMaterial();
            // The order 0,2,1 and 0,3,2 sets the triangle winding, which decides which side of the
            // quad is rendered.
            materialManager.addIndex(currentVertexIndex, material);
            materialManager.addIndex(currentVertexIndex + 2, material);
            materialManager.addIndex(currentVertexIndex + 1, material);
            materialManager.addIndex(currentVertexIndex, material);
            materialManager.addIndex(currentVertexIndex + 3, material);
            materialManager.addIndex(currentVertexIndex + 2, material);


            // Skirts are added only on the park's outer border: side 0 at z=0, 1 at the last x
            // column, 2 at the last z row, 3 at x=0.
            if (patch.z <= 0)
            {
                addSide(patch, 0);
            }

            if (patch.x >= GameController.Instance.park.xSize - 1)
            {
                addSide(patch, 1);
            }

            if (patch.z >= GameController.Instance.park.zSize - 1)
            {
                addSide(patch, 2);
            }

            if (patch.x <= 0)
            {
                addSide(patch, 3);
            }
        }

        // With no patches the old mesh data is left in place, and only the renderer and collider
        // are disabled below.
        if (vertices.Count > 0)
        {
            // Clears first so the old triangle indices never refer past the new vertex count.
            // Vertices are also set before triangles for the same reason.
            waterMesh.Clear();
            // Submesh i is drawn with material i, so the material list and the index lists must
            // come out in the same order.
            meshRenderer.sharedMaterials = materialManager.getMaterials().ToArray();
            waterMesh.subMeshCount = materialManager.getMaterials().Count;
            waterMesh.SetVertices(vertices);
            waterMesh.SetNormals(normals);

            List<List<int>> indexLists = materialManager.getIndizesLists();
            for (int submeshIndex = 0; submeshIndex < indexLists.Count; submeshIndex++)
            {
                List<int> indexList = indexLists[submeshIndex];
                waterMesh.SetTriangles(indexList, submeshIndex);
            }

            waterMesh.SetUVs(0, uv);
            
            // Reads the existing block first, so other properties already on the renderer are
            // kept.
            meshRenderer.GetPropertyBlock(materialPropertyBlock);
            setWaterColors();
            meshRenderer.SetPropertyBlock(materialPropertyBlock);
    
            
            // Reassigning the shared mesh makes the collider pick up the new geometry.
            meshCollider.sharedMesh = waterMesh;
            meshFilter.sharedMesh = waterMesh;
        }

        meshRenderer.enabled = (vertices.Count > 0);
        meshCollider.enabled = (vertices.Count > 0);

        // Lets any material replacement reapply on top of the new sharedMaterials.
        MaterialReplacementManager materialReplacementManager = GetComponent<MaterialReplacementManager>();
        if (materialReplacementManager != null)
        {
            materialReplacementManager.reapplyWithChangedOriginalMaterials();
        }

        // Buffers must be empty before the next rebuild, because vertex offsets are taken from
        // vertices.Count.
        vertices.Clear();
        normals.Clear();
        uv.Clear();
        materialManager.Clear();

        // Any attached particles are recycled after a rebuild, then re-evaluated for the current
        // weather.
        if (hasParticlesAttached)
        {
            recycle();
        }

        updateRainParticles();
    }

    private int propertyColor = Shader.PropertyToID("_Color");
    private int propertyColor2 = Shader.PropertyToID("_Color2");
    private int propertyShoreColor = Shader.PropertyToID("_ShoreColor");

    private void setWaterColors()
    {
        Color primaryColor = waterBody.color;
        // The main colour is forced to about 39% opacity.
        primaryColor.a = 100.0f / 255f;
        materialPropertyBlock.SetColor(propertyColor, primaryColor);


        // Derived colours keep the hue. For HSV (0.6, 0.9, 0.8), the secondary colour is (0.6,
        // 0.9, 0.4) at alpha 230/255, and the shore colour is (0.6, 0.3, 0.8).
        Color.RGBToHSV(waterBody.color, out float h, out float s, out float v);

        Color secondaryColor = Color.HSVToRGB(h, s, v / 2.0f);
        secondaryColor.a = 230.0f / 255f;
        materialPropertyBlock.SetColor(propertyColor2, secondaryColor);

        Color shoreColor = Color.HSVToRGB(h, s / 3.0f, v);
        materialPropertyBlock.SetColor(propertyShoreColor, shoreColor);
    }

    private void addSide(LandPatch landPatch, int side)
    {
        // Uses corners side and side+1, wrapping around. For example, side 3 joins corner 3 to
        // corner 0.
        int first = side;
        int second = (first + 1) % (4);

        Vector3[] cornerPoints = landPatch.CornerPoints;
        // Horizontal normal perpendicular to the edge, taken from the cross product with up.
        Vector3 normal = Vector3.Cross(cornerPoints[first] - cornerPoints[second], Vector3.up).normalized;

        int currentVertexIndex = vertices.Count;

        float waterHeight = landPatch.WaterHeight - 0.05f;
        vertices.Add(new Vector3(cornerPoints[first].x, waterHeight, cornerPoints[first].z));
        vertices.Add(new Vector3(cornerPoints[second].x, waterHeight, cornerPoints[second].z));
        // The bottom vertices drop to y = -0.5 and are pulled 0.01 against the normal, which
        // slightly tilts the skirt.
        vertices.Add(new Vector3(cornerPoints[second].x - normal.x * 0.01f, -0.5f, cornerPoints[second].z - normal.z * 0.01f));
        vertices.Add(new Vector3(cornerPoints[first].x - normal.x * 0.01f, -0.5f, cornerPoints[first].z - normal.z * 0.01f));

        normals.Add(normal);
        normals.Add(normal);
        normals.Add(normal);
        normals.Add(normal);

        uv.Add(new Vector2(0, 0));
        uv.Add(new Vector2(1, 0));
        uv.Add(new Vector2(1, 1));
        uv.Add(new Vector2(0, 1));

        Material material = landPatch.WaterBody.getEdgeMaterial();
        materialManager.addIndex(currentVertexIndex, material);
        materialManager.addIndex(currentVertexIndex + 1, material);
        materialManager.addIndex(currentVertexIndex + 3, material);
        materialManager.addIndex(currentVertexIndex + 1, material);
        materialManager.addIndex(currentVertexIndex + 2, material);
        materialManager.addIndex(currentVertexIndex + 3, material);
    }

    /*
     * raining particle stuff
     */

    public void onRainingChanged(bool raining)
    {
        updateRainParticles();
    }

    public void onUndergroundModeChanged(bool undergroundMode, bool wasRequestedByUser)
    {
        // Particles are recycled before the object is deactivated. While inactive, Update does not
        // run, so pending rebuilds wait until the object is active again.
        if (undergroundMode && hasParticlesAttached)
        {
            recycle();
        }

        gameObject.SetActive(!undergroundMode);
    }

    /// <summary>
    /// Unity calls this when any camera starts seeing the renderer, so particles are re-evaluated
    /// then.
    /// </summary>
    private void OnBecameVisible()
    {
        updateRainParticles();
    }

    private void OnBecameInvisible()
    {
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }

        detachRainParticles();
    }

    private void updateRainParticles()
    {
        if (GameController.Instance.park.weatherController != null && GameController.Instance.park.weatherController.IsRaining)
        {
            attachRainParticles();
            return;
        }

        detachRainParticles();
    }

    private void attachRainParticles()
    {
        _ = meshRenderer.isVisible;
    }

    private void detachRainParticles()
    {
        if (hasParticlesAttached == false)
        {
            return;
        }

        // When visible, emission stops and recycling waits, so existing particles can fade rather
        // than vanish at once.
        if (meshRenderer.isVisible)
        {
            // Started by name, so the string must match the coroutine method name.
            StartCoroutine("recycleDelayed");
            return;
        }

        recycle();
    }

    private IEnumerator recycleDelayed()
    {
        WaterParticleEffect[] particleSystems = GetComponentsInChildren<WaterParticleEffect>();
        foreach (WaterParticleEffect waterParticleEffect in particleSystems)
        {
            waterParticleEffect.particleSystemInstance.Stop();
        }

        // After this delay, recycle stops the systems again and returns them.
        yield return new WaitForSeconds(15.0f);

        recycle();
    }

    /// <summary>
    /// Stops and recycles every WaterParticleEffect below this object, then clears the attached
    /// flag.
    /// </summary>
    private void recycle()
    {
        WaterParticleEffect[] particleSystems = GetComponentsInChildren<WaterParticleEffect>();
        foreach (WaterParticleEffect waterParticleEffect in particleSystems)
        {
            waterParticleEffect.particleSystemInstance.Stop();

            waterParticleEffect.Recycle();
        }

        hasParticlesAttached = false;
    }
}
