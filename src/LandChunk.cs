/*
 * Builds and maintains the terrain for one rectangular block of land patches, along with the
 * decorations and water drawn with it. render walks every patch in the block. renderPatch appends
 * each patch's two top triangles and any exposed side walls to shared vertex, normal, UV and
 * per-material index lists. render then loads those lists into one multi-submesh Mesh, the
 * bounding mesh and the collider, and clears them for the next rebuild. Side decorators are
 * collected per material and merged into child objects on the next Update. Ground decorators are
 * redrawn every visible frame with instancing, and water chunks are created lazily per water body.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class LandChunk : MonoBehaviour
{
    /// <summary>
    /// Resolves the singleton on every access rather than caching it.
    /// </summary>
    private GameController gameController => GameController.Instance;

    public const int texturesPerTile = 2;
    public const int textureSplatMapSize = 256;
    /// <summary>
    /// 256 / 2 = 128 tiles share one splat texture along each axis.
    /// </summary>
    public const int tilesPerTexture = textureSplatMapSize / texturesPerTile;

    public const int chunkSize = 16;
    private const int lowestPossiblePoint = -1;

    // Position identify a coordinate of landChunk (not world position)
    [System.NonSerialized]
    public int fromX;
    [System.NonSerialized]
    public int fromZ;
    [System.NonSerialized]
    public int toX;
    [System.NonSerialized]
    public int toZ;

    private Mesh terrainMesh;
    private BoundingMesh boundingMesh;
    private Renderer meshRenderer;


    /// <summary>
    /// Scratch buffers filled by renderPatch and emptied at the end of render, so each rebuild
    /// starts from empty lists without reallocating.
    /// </summary>
    private List<Vector3> vertices = new List<Vector3>(2048);
    private List<Vector3> normals = new List<Vector3>(2048);
    private List<Vector2> uv = new List<Vector2>(2048);
    private List<int> combinedIndizes = new List<int>(2048);
    /// <summary>
    /// Groups vertex indices by material so each material becomes its own submesh.
    /// </summary>
    private MaterialManager materialManager = new MaterialManager();

    public GroundDecoratorsManager groundDecoratorsManager = new GroundDecoratorsManager();
    public SideDecoratorsManager sideDecoratorsManager = new SideDecoratorsManager();
    private Dictionary<WaterBody, WaterChunk> waterChunks;


    /// <summary>
    /// Set by render and consumed by Update, which merges the side decorators once and clears the
    /// flag.
    /// </summary>
    public bool sideDecoratorsDirty;

    /// <summary>
    /// Creates a fresh Mesh per chunk and attaches a BoundingMesh on the Terrain layer, then
    /// subscribes to park events.
    /// </summary>
    private void Awake()
    {
        meshRenderer = GetComponent<Renderer>();

        boundingMesh = gameObject.AddComponent<BoundingMesh>();
        boundingMesh.layers = BoundingVolume.Layers.Terrain;
        terrainMesh = new Mesh();
        terrainMesh.name = "Terrain";
        gameObject.GetComponent<MeshFilter>().sharedMesh = terrainMesh;
        // Starts the component disabled, so Update does not run until Unity reports the renderer
        // as visible.
        OnBecameInvisible();

        gameController.park.OnUndergroundModeEnabledChanged += onUndergroundModeEnabledChanged;
        gameController.park.OnWaterBodyRemoved += onWaterBodyRemoved;
    }

    /// <summary>
    /// Must be called after Awake so the BoundingMesh exists when it is registered.
    /// </summary>
    public void Initialize()
    {
        boundingMesh.registerBoundingVolume();
    }

    /// <summary>
    /// Submesh indices are handed out in first-seen order. The first material added gets list 0,
    /// the next new one list 1, and so on. getMaterials and getIndizesLists therefore line up
    /// position by position with the mesh submeshes set in render.
    /// </summary>
    public class MaterialManager
    {
        private List<Material> materials = new List<Material>();
        private List<List<int>> indizesLists = new List<List<int>>();
        private Dictionary<Material, int> materialIndexMapping = new Dictionary<Material, int>();

        public void addIndex(int index, Material material)
        {
            int materialIndex;

            if (!materialIndexMapping.TryGetValue(material, out materialIndex))
            {
                materialIndex = materials.Count;
                materials.Add(material);
                indizesLists.Add(new List<int>(2048));
                materialIndexMapping.Add(material, materialIndex);
            }

            indizesLists[materialIndex].Add(index);
        }

        public List<Material> getMaterials()
        {
            return materials;
        }

        public List<List<int>> getIndizesLists()
        {
            return indizesLists;
        }

        /// <summary>
        /// Drops both the materials and their index lists, so indices from one rebuild never leak
        /// into the next.
        /// </summary>
        public void Clear()
        {
            materials.Clear();
            indizesLists.Clear();
            materialIndexMapping.Clear();
        }
    }

    /// <summary>
    /// Collects decorator meshes with their transforms, grouped by material, and turns each group
    /// into one merged mesh on a child GameObject.
    /// </summary>
    public class SideDecoratorsManager
    {
        public class SideDecoratorEntry
        {
            public Mesh mesh;
            public Matrix4x4 transform;
            public int side;
            /// <summary>
            /// Inactive entries stay in their list but are skipped when combining.
            /// </summary>
            public bool active = true;
        }

        private Dictionary<Material, List<SideDecoratorEntry>> materialEntriesAssoc =
            new Dictionary<Material, List<SideDecoratorEntry>>();

        public List<GameObject> generatedGameObjects = new List<GameObject>();
        private List<Mesh> generatedMeshes = new List<Mesh>();

        /// <summary>
        /// Returns the entry so the caller can later change its fields, such as active, before the
        /// next combine.
        /// </summary>
        public SideDecoratorEntry add(Mesh mesh, Material material, Matrix4x4 transform)
        {
            List<SideDecoratorEntry> decoratorEntries;
            if (!materialEntriesAssoc.TryGetValue(material, out decoratorEntries))
            {
                decoratorEntries = new List<SideDecoratorEntry>(40);
                materialEntriesAssoc.Add(material, decoratorEntries);
            }

            SideDecoratorEntry entry = new SideDecoratorEntry();
            entry.mesh = mesh;
            entry.transform = transform;

            decoratorEntries.Add(entry);

            return entry;
        }

        /// <summary>
        /// Only forgets the collected entries; the merged objects from the last combine stay alive
        /// until clearGeneratedObjects or the next combine.
        /// </summary>
        public void clearData()
        {
            materialEntriesAssoc.Clear();
        }

        /// <summary>
        /// Destroys both the meshes created by combine and their GameObjects, so repeated combines
        /// do not accumulate objects.
        /// </summary>
        public void clearGeneratedObjects()
        {
            foreach (Mesh generatedMesh in generatedMeshes)
            {
                Destroy(generatedMesh);
            }
            generatedMeshes.Clear();

            foreach (GameObject generatedGameObject in generatedGameObjects)
            {
                Destroy(generatedGameObject);
            }
            generatedGameObjects.Clear();
        }

        /// <summary>
        /// Rebuilds from scratch: previous merged objects are destroyed first. Then one
        /// "SideDecorators" child is created per material that has at least one active entry.
        /// </summary>
        public void combine(GameObject parent)
        {
            clearGeneratedObjects();

            foreach (KeyValuePair<Material, List<SideDecoratorEntry>> entriesPair in materialEntriesAssoc)
            {
                //ok, we need to combine all meshes for the same material into one mesh.

                //get the amount of active instances
                int count = 0;
                // The first pass counts active entries so the CombineInstance array has exactly
                // one slot per mesh that is merged.
                for (int i = 0; i < entriesPair.Value.Count; i++)
                {
                    if (entriesPair.Value[i].active)
                    {
                        count++;
                    }
                }

                if (count > 0)
                {
                    CombineInstance[] instances = new CombineInstance[count];

                    // j only advances on active entries, so the array is filled densely in list
                    // order.
                    int j = 0;
                    for (int i = 0; i < entriesPair.Value.Count; i++)
                    {
                        SideDecoratorEntry entry = entriesPair.Value[i];

                        if (entry.active)
                        {
                            instances[j].mesh = entry.mesh;
                            instances[j].transform = entry.transform;
                            j++;
                        }
                    }

                    GameObject go = new GameObject("SideDecorators");
                    generatedGameObjects.Add(go);
                    go.transform.parent = parent.transform;
                    // Zero local position and identity rotation keep the entry transforms relative
                    // to the chunk object.
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;

                    MeshFilter meshFilter = go.AddComponent<MeshFilter>();
                    Mesh mesh = new Mesh();
                    mesh.name = "Combined Terrain";
                    mesh.CombineMeshes(instances);
                    generatedMeshes.Add(mesh);
                    meshFilter.mesh = mesh;


                    MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
                    meshRenderer.sharedMaterial = entriesPair.Key;
                    meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
                }
            }
        }
    }


    public class GroundDecoratorsManager
    {

        /// <summary>
        /// Holds every placement of one decorator mesh, bucketed by the land patch it stands on.
        /// This lets one patch's placements be dropped by removing a single dictionary key.
        /// </summary>
        private class GroundDecoratorsEntry
        {
            // now for optimization we can't keep an list of all transforms because it might possible that all decorators (e.g. flower pots) are placed
            // at the same chunk that would cause ~1000 transforms in one list which then would be looped each frame.
            // so we handle all transforms which are placed on one LandPatch the same way as suggested on Unity to Batch a set of meshes as few as possible
            // to the GPU. we could try a different approach in a different way but we should consider in addition that decorator objects can be removed by the user -
            // --> if we have a big array we would need to recalculate it everytime a decorator is removed or added which might cause performance spikes.
            // Batch by LandPatch is a lightweight alternative.
            // https://docs.unity3d.com/de/2018.3/Manual/DrawCallBatching.html
            public Mesh mesh;
            public Material material;

            private Dictionary<LandPatch, List<Matrix4x4>> transforms = new Dictionary<LandPatch, List<Matrix4x4>>();
            private List<Matrix4x4> combinedTransformsList = new List<Matrix4x4>();
            /// <summary>
            /// Cached flat copy of all transforms, set to null whenever a patch bucket changes and
            /// rebuilt lazily on the next render.
            /// </summary>
            private Matrix4x4[] combinedTransformsArray;

            /// <summary>
            /// Graphics.DrawMesh and DrawMeshInstanced submit for the current frame only, so this
            /// has to be called every frame for the decorators to stay on screen.
            /// </summary>
            public void render()
            {
                if (combinedTransformsArray == null)
                {
                    combinedTransformsList.Clear();
                    foreach (List<Matrix4x4> transformList in transforms.Values)
                    {
                        combinedTransformsList.AddRange(transformList);
                    }
                    combinedTransformsArray = combinedTransformsList.ToArray();
                }

                // Uses one instanced call when the device supports instancing; otherwise it issues
                // one DrawMesh per transform.
                if (SystemInfo.supportsInstancing)
                {
                    Graphics.DrawMeshInstanced(mesh, 0, material, combinedTransformsArray, combinedTransformsArray.Length, null, ShadowCastingMode.Off);
                }
                else
                {
                    foreach (Matrix4x4 matrix in combinedTransformsArray)
                    {
                        Graphics.DrawMesh(mesh, matrix, material, 0, null, 0, null, ShadowCastingMode.Off);
                    }
                }
            }

            public void addTransform(LandPatch landPatch, Matrix4x4 transform)
            {
                List<Matrix4x4> transformList;
                if (!transforms.TryGetValue(landPatch, out transformList))
                {
                    transformList = new List<Matrix4x4>(20);
                    transforms.Add(landPatch, transformList);
                }

                transformList.Add(transform);
                // reset combined array.
                combinedTransformsArray = null;
            }

            /// <summary>
            /// Only invalidates the cache when the patch actually had transforms.
            /// </summary>
            public void removeGroundDecorators(LandPatch landPatch)
            {
                if (transforms.Remove(landPatch))
                {
                    combinedTransformsArray = null;
                }
            }
        }

        private List<GroundDecoratorsEntry> decoratorsEntries = new List<GroundDecoratorsEntry>();
        /// <summary>
        /// Maps a mesh to its position in decoratorsEntries; entries are keyed by mesh alone.
        /// </summary>
        private Dictionary<Mesh, int> meshIndexMapping = new Dictionary<Mesh, int>();

        public void addMesh(LandPatch landPatch, Mesh mesh, Material material, Matrix4x4 matrix)
        {
            //now we do the same we did with SideDecoratorManager. but this time for a different "purpose".
            //since references to ground decorators will get changed when there is a winter, or a snow pile, etc, we will organize them
            //in a array of arrays. there will be one array with decorators for each material. this way we can update the decorator's materials
            //by replacing one array instead of updating each object. that should be a good way to improve performance when winter develop and we have to
            //replace the materials a lot of times.

            int decoratorEntriesIndex;
            GroundDecoratorsEntry groundDecoratorsEntry;
            // The material is stored only when a mesh is first seen; a different material passed
            // later for the same mesh is not recorded.
            if (!meshIndexMapping.TryGetValue(mesh, out decoratorEntriesIndex))
            {
                decoratorEntriesIndex = decoratorsEntries.Count;

                groundDecoratorsEntry = new GroundDecoratorsEntry();
                decoratorsEntries.Add(groundDecoratorsEntry);
                groundDecoratorsEntry.mesh = mesh;
                groundDecoratorsEntry.material = material;

                meshIndexMapping.Add(mesh, decoratorEntriesIndex);
            }
            groundDecoratorsEntry = decoratorsEntries[decoratorEntriesIndex];

            groundDecoratorsEntry.addTransform(landPatch, matrix);
        }

        /// <summary>
        /// Removes the given patch's placements from every mesh entry; entries left with no
        /// transforms stay in the list and draw nothing.
        /// </summary>
        public void removeGroundDecorators(LandPatch landPatch)
        {
            foreach (GroundDecoratorsEntry groundDecoratorsEntry in decoratorsEntries)
            {
                groundDecoratorsEntry.removeGroundDecorators(landPatch);
            }
        }

        public void render()
        {
            foreach (GroundDecoratorsEntry groundDecoratorsEntry in decoratorsEntries)
            {
                groundDecoratorsEntry.render();
            }
        }

        /// <summary>
        /// Forgets all entries and the mesh lookup; decorators must be added again before they
        /// draw.
        /// </summary>
        public void Clear()
        {
            decoratorsEntries.Clear();
            meshIndexMapping.Clear();
        }

    }

    /// <summary>
    /// Creates the dictionary and the water chunk on first request. Each water body gets its own
    /// instance of the park's water chunk prefab, linked back to that body.
    /// </summary>
    public WaterChunk getWaterChunk(WaterBody waterBody)
    {
        if (waterChunks == null)
        {
            waterChunks = new Dictionary<WaterBody, WaterChunk>();
        }

        if (!waterChunks.ContainsKey(waterBody))
        {
            waterChunks.Add(waterBody, Instantiate(GameController.Instance.park.waterChunkGO));
            waterChunks[waterBody].waterBody = waterBody;
        }

        return waterChunks[waterBody];
    }

    /// <summary>
    /// Unlike getWaterChunk, this never creates anything.
    /// </summary>
    public bool hasWaterChunk(WaterBody waterBody)
    {
        return waterChunks != null && waterChunks.ContainsKey(waterBody);
    }

    /// <summary>
    /// Destroys the chunk's GameObject and removes the entry, so a later getWaterChunk for the same
    /// body would instantiate a new one.
    /// </summary>
    private void onWaterBodyRemoved(WaterBody waterBody)
    {
        if (waterChunks != null && waterChunks.ContainsKey(waterBody))
        {
            Destroy(waterChunks[waterBody].gameObject);
            waterChunks.Remove(waterBody);
        }
    }

    /// <summary>
    /// Releases the objects this chunk created itself: the merged side decorator objects and the
    /// terrain mesh.
    /// </summary>
    private void OnDestroy()
    {
        sideDecoratorsManager.clearGeneratedObjects();
        Destroy(terrainMesh);

        GameController.Instance.park.OnWaterBodyRemoved -= onWaterBodyRemoved;
    }

    /// <summary>
    /// Runs only while the component is enabled, which OnBecameVisible and OnBecameInvisible tie to
    /// visibility.
    /// </summary>
    private void Update()
    {
        if (!gameController.park.isInUndergroundMode())
        {
            groundDecoratorsManager.render();
        }

        if (sideDecoratorsDirty)
        {
            // The flag is cleared before combining, so a render that sets it again during the
            // frame triggers another combine next time.
            sideDecoratorsDirty = false;
            sideDecoratorsManager.combine(gameObject);
        }
    }

    private void onUndergroundModeEnabledChanged(bool undergroundModeEnabled, bool wasRequestedByUser)
    {
        // we don't have any way to draw in the underground yet,
        // so let's hide this manually (copied from Tile object)
        foreach (var decorator in sideDecoratorsManager.generatedGameObjects)
        {
            // Only the merged objects that exist at the moment of the event are switched.
            decorator.SetActive(!undergroundModeEnabled);
        }
    }

    /// <summary>
    /// Rebuilds the whole chunk mesh from the current patches. Side decorator entries are cleared
    /// first because renderPatch adds them again through the patches.
    /// </summary>
    public void render()
    {
        sideDecoratorsManager.clearData();

        // Track the lowest and highest patch heights so the bounds enclose all terrain in the
        // chunk.
        float minY = float.MaxValue;
        float maxY = float.MinValue;

        for (int x = fromX; x < toX; x++)
        {
            for (int z = fromZ; z < toZ; z++)
            {
                LandPatch patch = gameController.park.getTerrain(x, z);
                renderPatch(patch);
                patch.onBatchLandchunk(this);

                minY = Mathf.Min(minY, patch.getLowestHeight());
                maxY = Mathf.Max(maxY, patch.getHighestHeight());
            }
        }

        // With no vertices the mesh and collider are left as they were and only the renderer is
        // disabled.
        if (vertices.Count > 0)
        {
            terrainMesh.Clear();
            // Materials must match the submesh order produced by MaterialManager, so submesh i is
            // drawn with material i.
            meshRenderer.sharedMaterials = materialManager.getMaterials().ToArray();
            terrainMesh.subMeshCount = materialManager.getMaterials().Count;
            terrainMesh.SetVertices(vertices);
            terrainMesh.SetNormals(normals);

            List<List<int>> indizes = materialManager.getIndizesLists();
            for (int i = 0; i < indizes.Count; i++)
            {
                List<int> subIndizes = indizes[i];

                terrainMesh.SetTriangles(subIndizes, i);
                // The concatenation of all submesh indices gives the bounding mesh one triangle
                // list covering every material.
                combinedIndizes.AddRange(subIndizes);
            }

            terrainMesh.SetUVs(0, uv);

            boundingMesh.setMesh(vertices.ToArray(), combinedIndizes.ToArray());
            // Horizontal bounds come from the chunk's patch coordinates, vertical bounds from the
            // tracked min and max heights.
            boundingMesh.setBounds(new Bounds()
            {
                min = new Vector3(fromX, minY, fromZ),
                max = new Vector3(toX, maxY, toZ)
            });

            // Assigning the mesh to the collider again after the rebuild makes it use the new
            // geometry.
            gameObject.GetComponent<MeshCollider>().sharedMesh = terrainMesh;
            gameObject.GetComponent<MeshFilter>().sharedMesh = terrainMesh;
        }
        else
        {
            // if we aren't showing a mesh, why should we render it?
            meshRenderer.enabled = false;
        }

        // set the texture.
        MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
        // The splat texture is looked up by the chunk's origin, and renderPatch's UVs select each
        // patch's slice within it.
        materialPropertyBlock.SetTexture("_SplatTex", gameController.park.getTerrainTexture(fromX, fromZ));
        meshRenderer.SetPropertyBlock(materialPropertyBlock);

        MaterialReplacementManager materialReplacement = GetComponent<MaterialReplacementManager>();
        if (materialReplacement != null)
        {
            materialReplacement.reapplyWithChangedOriginalMaterials();
        }

        // Side decorator entries were just refilled, so the merged objects are rebuilt on the next
        // Update.
        sideDecoratorsDirty = true;

        // Emptied only after the mesh and bounding mesh have been given their data.
        vertices.Clear();
        normals.Clear();
        uv.Clear();
        materialManager.Clear();
        combinedIndizes.Clear();
    }

    // Determine if this LandChunk contains the given patch
    public bool contains(LandPatch landPatch)
    {
        // Half-open ranges: with fromX = 16 and toX = 32, a patch at x = 32 belongs to the next
        // chunk.
        return fromX <= landPatch.x && toX > landPatch.x
            && fromZ <= landPatch.z && toZ > landPatch.z;
    }

    // When going out of the view, no need to update this object
    private void OnBecameVisible()
    {
        enabled = true;
    }

    /// <summary>
    /// Also called from Awake. While the game is quitting the component is left enabled instead of
    /// being switched off.
    /// </summary>
    private void OnBecameInvisible()
    {
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }
        enabled = false;
    }

    private void renderPatch(LandPatch patch)
    {
        // 1 / (256 / 2) = 1/128, the UV width of one tile inside the splat texture.
        float textureX = 1f / (textureSplatMapSize / texturesPerTile);
        float textureZ = 1f / (textureSplatMapSize / texturesPerTile);

        // Each patch picks its slice by coordinate modulo 128. For example, patch.x = 130 gives
        // 130 % 128 = 2 and an offset of 2 / 128 = 0.015625.
        Vector2 subTextureOffset = new Vector2((patch.x % tilesPerTexture) * textureX,
                                               (patch.z % tilesPerTexture) * textureZ);
        Vector3[] landpatchPxPy = patch.CornerPoints;

        // Top vertices are moved down by 0.001 units.
        Vector3 normalOffset = -Vector3.up * 0.001f;

        vertices.Add(patch.Triangles[0].vertex0 + normalOffset);
        vertices.Add(patch.Triangles[0].vertex1 + normalOffset);
        vertices.Add(patch.Triangles[0].vertex2 + normalOffset);
        vertices.Add(patch.Triangles[1].vertex0 + normalOffset);
        vertices.Add(patch.Triangles[1].vertex1 + normalOffset);
        vertices.Add(patch.Triangles[1].vertex2 + normalOffset);

        Vector2 uvScale = new Vector2(textureX, textureZ);

        // Patch UVs are scaled to one slice and shifted to that patch's slice.
        uv.Add(Vector2.Scale(patch.Triangles[0].uv0, uvScale) + subTextureOffset);
        uv.Add(Vector2.Scale(patch.Triangles[0].uv1, uvScale) + subTextureOffset);
        uv.Add(Vector2.Scale(patch.Triangles[0].uv2, uvScale) + subTextureOffset);
        uv.Add(Vector2.Scale(patch.Triangles[1].uv0, uvScale) + subTextureOffset);
        uv.Add(Vector2.Scale(patch.Triangles[1].uv1, uvScale) + subTextureOffset);
        uv.Add(Vector2.Scale(patch.Triangles[1].uv2, uvScale) + subTextureOffset);

        // The stored normal is the negated triangle normal, the same sign used in getNormalAt.
        normals.Add(-patch.Triangles[0].normal);
        normals.Add(-patch.Triangles[0].normal);
        normals.Add(-patch.Triangles[0].normal);
        normals.Add(-patch.Triangles[1].normal);
        normals.Add(-patch.Triangles[1].normal);
        normals.Add(-patch.Triangles[1].normal);

        var mat = ScriptableSingleton<AssetManager>.Instance.terrainMaterial;
        // The six top vertices are the last six added and form two triangles of the shared terrain
        // material.
        materialManager.addIndex(vertices.Count - 6, mat);
        materialManager.addIndex(vertices.Count - 5, mat);
        materialManager.addIndex(vertices.Count - 4, mat);
        materialManager.addIndex(vertices.Count - 3, mat);
        materialManager.addIndex(vertices.Count - 2, mat);
        materialManager.addIndex(vertices.Count - 1, mat);

        // Decorators are cleared from the patch before the side loop below adds them again for the
        // sides that still need them.
        patch.removeTileSideDecorators();

        // Carries the previous side's decorator result into the next iteration; side 0's result is
        // kept separately for use at side 3.
        bool lastSideDecoratorOnPostiveZAdded = false;
        bool lastSideDecoratorOnNegativeZAdded = false;
        //pass through the four sides of the tiles
        for (int j = 0; j < 4; j++)
        {
            // calculate the coordinates to make the loop more readable
            int sp = (j + 1) % 4;

            // The horizontal direction perpendicular to this edge, used both as the wall normal
            // and to find the neighbouring patch.
            Vector3 aheadVector = Vector3.Cross((landpatchPxPy[j] - landpatchPxPy[sp]), Vector3.up).normalized;
            // -1 is the bottom used when no neighbour patch is found, so the wall then reaches
            // down to y = -1.
            float nextHeight = -1;
            float nextNextHeight = -1;

            int sideAmount = 0;

            // if in future we implement multiple cliffs we need to do some changes here
            bool cliff = false;

            // Marks sides that lie on the park border: side 0 at z = 0, side 1 at the last x, side
            // 2 at the last z and side 3 at x = 0. The wall is still built, but no decorator is
            // added.
            if (sideAmount == 0 && (j == 0 && patch.z == 0
                || j == 1 && patch.x == gameController.park.xSize - 1
                || j == 2 && patch.z == gameController.park.zSize - 1
                || j == 3 && patch.x == 0))
            {
                cliff = true;
            }

            if (sideAmount == 0)
            {
                // The neighbour is found by rounding the edge direction to a unit step. For
                // example, an aheadVector of (0, 0, -1) selects the patch at (x, z - 1).
                LandPatch nextPatch = gameController.park.getTerrain((int)(patch.x + (int)Mathf.RoundToInt(aheadVector.x)), (int)(patch.z + (int)Mathf.RoundToInt(aheadVector.z)));
                // The neighbour's shared edge is matched opposite-wise. For j = 0, corner 0 is
                // compared with the neighbour's corner 3 and corner 1 with its corner 2.
                int otherSp = (j + 2) % 4;
                int otherNextSp = (otherSp + 1) % 4;
                if (nextPatch != null)
                {
                    nextHeight = nextPatch.h[otherNextSp];
                    nextNextHeight = nextPatch.h[otherSp];
                    if (patch.h[j] <= nextHeight && patch.h[sp] <= nextNextHeight)
                    {
                        // No wall is needed when the neighbour is at least as high at both shared
                        // corners.
                        continue;
                    }
                }
            }

            // Every wall starts with the two top corners of the edge, followed by one bottom
            // vertex for each corner that stands above the neighbour.
            vertices.Add(landpatchPxPy[j]);
            vertices.Add(landpatchPxPy[sp]);

            uv.Add(new Vector2(0f, 0f));
            uv.Add(new Vector2(1f, 0f));

            normals.Add(aheadVector);
            normals.Add(aheadVector);

            int additionalVertices = 0;
            // Ends up as 2 plus the number of bottom vertices, so vertices.Count - cliffMatBase is
            // the index of this wall's first vertex.
            int cliffMatBase = 2;

            bool addTileSideDecorator = false;

            Vector3 decoratorStartPosition = landpatchPxPy[j];
            Vector3 decoratorEndPosition = landpatchPxPy[sp];

            if (patch.h[j] > nextHeight)
            {
                Vector3 vert1 = landpatchPxPy[j];
                vert1.y = nextHeight;
                vertices.Add(vert1);
                // V grows with the drop to the neighbour, so the wall texture tiles by height.
                uv.Add(new Vector2(0, landpatchPxPy[j].y - vert1.y));
                normals.Add(aheadVector);
                additionalVertices += 1;
                cliffMatBase += 1;
                addTileSideDecorator = true;

                decoratorStartPosition = vert1;
            }
            if (patch.h[sp] > nextNextHeight)
            {
                Vector3 vert2 = landpatchPxPy[sp];
                vert2.y = nextNextHeight;
                vertices.Add(vert2);
                uv.Add(new Vector2(1, landpatchPxPy[sp].y - vert2.y));
                normals.Add(aheadVector);
                additionalVertices += 1;
                cliffMatBase += 1;
                addTileSideDecorator = true;

                decoratorEndPosition = vert2;
            }

            // Edge sides of the park get geometry but no side decorator.
            if (addTileSideDecorator && !cliff)
            {
                bool skipNextSideDecoration = j == 3 && lastSideDecoratorOnNegativeZAdded;
                patch.addTileSideDecorator(j, landpatchPxPy[j], landpatchPxPy[sp], decoratorStartPosition, decoratorEndPosition,
                    this, lastSideDecoratorOnPostiveZAdded, skipNextSideDecoration);
            }

            lastSideDecoratorOnPostiveZAdded = addTileSideDecorator;
            if (j == 0)
            {
                // we store the state of the first since we need it in the next update cycle. since here its not there anymore
                lastSideDecoratorOnNegativeZAdded = addTileSideDecorator;

            }

            //add pavement material
            var baseMat = ScriptableSingleton<AssetManager>.Instance.terrainTypes[(int)patch.TerrainType].cliffMaterial;
            // First wall triangle: top j, top sp, and the first bottom vertex.
            materialManager.addIndex(vertices.Count - cliffMatBase + 0, baseMat);
            materialManager.addIndex(vertices.Count - cliffMatBase + 1, baseMat);
            materialManager.addIndex(vertices.Count - cliffMatBase + 2, baseMat);

            //if additional vertices are added (cliff-tile) add additional pavement of the side material
            if (additionalVertices > 1)
            {
                materialManager.addIndex(vertices.Count - cliffMatBase + 3, baseMat);
                materialManager.addIndex(vertices.Count - cliffMatBase + 2, baseMat);
                materialManager.addIndex(vertices.Count - cliffMatBase + 1, baseMat);
            }
        }
    }


    /// <summary>
    /// Averages the negated terrain normals found at eight points spaced 0.1 to 0.2 units around
    /// the position. Points with no patch are left out of both the sum and the count.
    /// </summary>
    private Vector3 calculateSmoothNormal(Vector3 position)
    {
        Vector3 normal = Vector3.zero;
        int normalPoints = 0;

        getNormalAt(position + new Vector3(0.2f, 0f, 0.1f), ref normalPoints, ref normal);
        getNormalAt(position + new Vector3(0.2f, 0f, -0.1f), ref normalPoints, ref normal);
        getNormalAt(position + new Vector3(-0.2f, 0f, 0.1f), ref normalPoints, ref normal);
        getNormalAt(position + new Vector3(-0.2f, 0f, -0.1f), ref normalPoints, ref normal);

        getNormalAt(position + new Vector3(0.1f, 0f, 0.2f), ref normalPoints, ref normal);
        getNormalAt(position + new Vector3(0.1f, 0f, -0.2f), ref normalPoints, ref normal);
        getNormalAt(position + new Vector3(-0.1f, 0f, 0.2f), ref normalPoints, ref normal);
        getNormalAt(position + new Vector3(-0.1f, 0f, -0.2f), ref normalPoints, ref normal);

        normal /= normalPoints;

        return normal;
    }

    /// <summary>
    /// Adds the negated normal of the patch at the given position and counts it, but only when a
    /// patch exists there.
    /// </summary>
    private void getNormalAt(Vector3 position, ref int c, ref Vector3 normal)
    {
        LandPatch patch = gameController.park.getTerrain(position);
        if (patch != null)
        {
            normal += -patch.getNormal(position);
            c++;
        }
    }
}
