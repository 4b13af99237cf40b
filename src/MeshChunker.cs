/*
 * Sorts renderers into a grid of 32-unit cubic cells over the park. Each one is drawn either by
 * GPU indirect instancing or by baking it into one merged mesh per material. add() returns false
 * when merging is requested or any shared material lacks the instancing tag; otherwise it stores
 * the renderer's transform and custom colors in an InstancedChunk keyed by mesh in its cell.
 * addMerged copies world-space geometry into a MeshChunk keyed by material and queues it. Each
 * late update first rebuilds queued merged chunks, then culls and draws the instanced chunks
 * against the camera frustum and a light-swept shadow frustum. Handles and MeshData entries stored
 * on the ChunkedMesh are the route for later updates and removals.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.ObjectModel;

public class MeshChunker : MonoBehaviour, ILateUpdateEvent, IEventedObject
{
    public MeshChunker()
    {
    }

    public PooledLinkedListNode<ILateUpdateEvent> lateUpdateListNode { get; set; }

    private void Awake()
    {
        // These statics are shared by every nested InstancedChunkData. Until the first Awake they
        // hold zero and the scratch block is null, so updateProperties depends on this having run.
        materialPropertyBlockStatic = new MaterialPropertyBlock();
        customColor1ID = Shader.PropertyToID("_CustomColor1");
        customColor2ID = Shader.PropertyToID("_CustomColor2");
        customColor3ID = Shader.PropertyToID("_CustomColor3");
        customColor4ID = Shader.PropertyToID("_CustomColor4");
        lightDimmingID = Shader.PropertyToID("_LightDimming");
        customColorIDs = new int[]
        {
            customColor1ID,
            customColor2ID,
            customColor3ID,
            customColor4ID
        };
        localToWorldBufferID = Shader.PropertyToID("localToWorldBuffer");
        worldToLocalBufferID = Shader.PropertyToID("worldToLocalBuffer");

        // The wrapper is built once over the live list, so entries added to instancedChunksList
        // later still show through getChunks().
        instancedChunksListReadOnly = instancedChunksList.AsReadOnly();

        // Rounding up gives a partial edge region its own cell. For example, a park xSize of 100
        // gives 100/32 = 3.125, so chunksX is 4.
        chunksX = Mathf.CeilToInt((float)(GameController.Instance.park.xSize) / (float)chunkSize);
        chunksY = Mathf.CeilToInt((float)(GameController.Instance.park.ySize) / (float)chunkSize);
        chunksZ = Mathf.CeilToInt((float)(GameController.Instance.park.zSize) / (float)chunkSize);

        // This is a flat array with one collection per cell, indexed by getChunkID. Both arrays
        // must have the same length because add and addMerged use one ID for both.
        meshChunkCollections = new MeshChunkCollection[chunksX * chunksY * chunksZ];

        for (int i = 0; i < meshChunkCollections.Length; i++)
        {
            meshChunkCollections[i] = new MeshChunkCollection();
        }

        instancedChunkCollections = new InstancedChunkCollection[chunksX * chunksY * chunksZ];
        for (int i = 0; i < instancedChunkCollections.Length; i++)
        {
            instancedChunkCollections[i] = new InstancedChunkCollection();
        }

        // OnDestroy undoes this registration unless the game controller is gone or quitting.
        ObjectEventManager.add(this);
    }

    /// <summary>
    /// Queued merged chunks are rebuilt before drawing, so geometry changes made earlier in the
    /// frame appear in this frame's render.
    /// </summary>
    public void eventLateUpdate()
    {
        while (dirtyChunksQueue.Count > 0)
        {
            var dirtyChunk = dirtyChunksQueue.Dequeue();
            // Rebuilds run one after another because every MeshChunk writes into the same scratch
            // lists on this component.
            dirtyChunk.rebuild(this);

            // Clearing the set entry only after the rebuild lets a later markChunkDirty queue the
            // chunk again. Marks made before this point collapse into this single rebuild.
            dirtyChunks.Remove(dirtyChunk);
        }

        render(Camera.main, GameController.Instance.lightRig.keyLight);
    }

    /// <summary>
    /// Both plane arrays are reused every frame and overwritten in place. Each instanced chunk then
    /// decides for itself whether it is visible or only casting shadows into view.
    /// </summary>
    public void render(Camera camera, Light mainLight)
    {
        GeometryUtility.CalculateFrustumPlanes(camera, planes);
        calculateShadowFrustumPlanes(camera, mainLight, shadowPlanes);

        var chunks = instancedChunksList;
        foreach (var instancedChunk in chunks)
        {
            instancedChunk.render(camera, planes, shadowPlanes);
        }
    }

    /// <summary>
    /// Projects the camera's four viewport corners onto the ground plane y = 0. Each side of that
    /// quad is then swept along the light direction into a plane, so any box whose shadow could
    /// land in view passes the test. A corner ray that misses the ground (parallel, or hitting
    /// behind the camera) leaves that corner at the origin.
    /// </summary>
    private void calculateShadowFrustumPlanes(Camera camera, Light light, Plane[] planes)
    {
        var lightDirection = light.transform.forward;

        var r0 = camera.ViewportPointToRay(new Vector3(0, 0, 0));
        var r1 = camera.ViewportPointToRay(new Vector3(1, 0, 0));
        var r2 = camera.ViewportPointToRay(new Vector3(0, 1, 0));
        var r3 = camera.ViewportPointToRay(new Vector3(1, 1, 0));

        var p0 = Vector3.zero;
        var p1 = Vector3.zero;
        var p2 = Vector3.zero;
        var p3 = Vector3.zero;

        if (shadowCollisionPlane.Raycast(r0, out float hitStart0))
        {
            p0 = r0.GetPoint(hitStart0);
        }
        if (shadowCollisionPlane.Raycast(r1, out float hitStart1))
        {
            p1 = r1.GetPoint(hitStart1);
        }
        if (shadowCollisionPlane.Raycast(r2, out float hitStart2))
        {
            p2 = r2.GetPoint(hitStart2);
        }
        if (shadowCollisionPlane.Raycast(r3, out float hitStart3))
        {
            p3 = r3.GetPoint(hitStart3);
        }

        // With p0 bottom-left, p1 bottom-right, p2 top-left and p3 top-right, the operand order in
        // each cross product makes the normals face into the quad. For example, with a camera
        // looking along +z and light straight down (0,-1,0), the left edge p2-p0 is (0,0,1), and
        // (0,0,1)×(0,-1,0) = (1,0,0), pointing right and inward. TestPlanesAABB needs inward
        // normals.
        var center0 = (p0 + p2) / 2.0f;
        planes[0].SetNormalAndPosition(Vector3.Cross(Vector3.Normalize(p2 - p0), lightDirection).normalized, center0);

        var center1 = (p1 + p3) / 2.0f;
        planes[1].SetNormalAndPosition(Vector3.Cross(Vector3.Normalize(p1 - p3), lightDirection).normalized, center1);
        
        var center2 = (p0 + p1) / 2.0f;
        planes[2].SetNormalAndPosition(Vector3.Cross(Vector3.Normalize(p0 - p1), lightDirection).normalized, center2);
        
        var center3 = (p2 + p3) / 2.0f;
        planes[3].SetNormalAndPosition(Vector3.Cross(Vector3.Normalize(p3 - p2), lightDirection).normalized, center3);
        

        // Caps the volume between heights 0 and 1000. A box lying fully below y = 0 or above y =
        // 1000 fails the shadow test.
        planes[4].SetNormalAndPosition(Vector3.down, Vector3.up * 1000.0f);
        planes[5].SetNormalAndPosition(Vector3.up, Vector3.zero);
    }

    /// <summary>
    /// Releases the merged meshes and the GPU buffers of the instanced chunks. The dirty queue is
    /// emptied so nothing points at destroyed meshes.
    /// </summary>
    private void OnDestroy()
    {
        if (meshChunkCollections != null)
        {
            foreach (var meshChunk in meshChunkCollections)
            {
                meshChunk.Kill();
            }
        }
        dirtyChunks.Clear();
        dirtyChunksQueue.Clear();

        if (instancedChunksList != null)
        {
            foreach (var instancedChunk in instancedChunksList)
            {
                instancedChunk.Kill();
            }
        }

        // Deregistration is skipped during shutdown, when the controller may already be torn down.
        if (GameController.Instance == null || GameController.Instance.isQuittingGame)
        {
            return;
        }

        ObjectEventManager.remove(this);
    }

    private int getChunkID(Vector3 position)
    {
        return getChunkID(position.x, position.y, position.z);
    }

    /// <summary>
    /// Floor-divides by the chunk size, then clamps, so positions outside the park fall into an
    /// edge cell. The Y row is stored reversed within each Z slice. For example, with a 4×2×4 grid,
    /// position (70, 5, 40) gives x = 2, y = 0, z = 1, and the ID is 4·2·1 + 4·(2-1-0) + 2 = 14.
    /// </summary>
    private int getChunkID(float x, float y, float z)
    {
        x = Mathf.Clamp(Mathf.FloorToInt(x / (float)chunkSize), 0, chunksX - 1);
        y = Mathf.Clamp(Mathf.FloorToInt(y / (float)chunkSize), 0, chunksY - 1);
        z = Mathf.Clamp(Mathf.FloorToInt(z / (float)chunkSize), 0, chunksZ - 1);

        return chunksX * chunksY * (int)z + chunksX * (chunksY - 1 - (int)y) + (int)x;
    }

    /// <summary>
    /// Assigned only by the Instance getter. cleanup() drops the reference without destroying the
    /// GameObject.
    /// </summary>
    private static MeshChunker __instance;
    private List<InstancedChunk> instancedChunksList = new List<InstancedChunk>();
    /// <summary>
    /// The queue keeps rebuild order, and the hash set beside it stops a chunk being queued twice.
    /// </summary>
    private Queue<MeshChunk> dirtyChunksQueue = new Queue<MeshChunk>();
    private HashSet<MeshChunk> dirtyChunks = new HashSet<MeshChunk>();
    /// <summary>
    /// This is the world-unit edge length of a cell on all three axes; Awake and getChunkID both
    /// divide by it.
    /// </summary>
    private int chunkSize = 32;
    private MeshChunkCollection[] meshChunkCollections;
    private InstancedChunkCollection[] instancedChunkCollections;
    private ReadOnlyCollection<InstancedChunk> instancedChunksListReadOnly;

    private int chunksX, chunksY, chunksZ;
    private Plane[] planes = new Plane[6];

    /// <summary>
    /// Horizontal plane at y = 0 that the viewport corner rays are cast onto when building the
    /// shadow frustum.
    /// </summary>
    private Plane shadowCollisionPlane = new Plane(Vector3.up, Vector3.zero);
    private Plane[] shadowPlanes = new Plane[6];

    /// <summary>
    /// Creates the component on a new GameObject on first access. AddComponent runs Awake at once,
    /// so the grid and shader IDs exist before the caller gets the instance back.
    /// </summary>
    public static MeshChunker Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = new GameObject("MeshChunker").AddComponent<MeshChunker>();
            }
            return __instance;
        }
    }

    public static void cleanup()
    {
        __instance = null;
    }

    /// <summary>
    /// The cell is chosen from the renderer's bounds center at insertion and is not recomputed when
    /// the transform changes later. The tag check runs only when this cell has no InstancedChunk
    /// for the mesh yet. Once one exists, later renderers sharing the mesh skip it. A mesh that
    /// fails the check is not remembered, so it is checked again on its next add.
    /// </summary>
    public bool add(ChunkedMesh chunkedMesh, MeshFilter meshFilter, MeshRenderer meshRenderer, GameObject rootObject, bool mergeMeshes)
    {
        if (mergeMeshes)
        {
            // Returns before touching any cell, so nothing is recorded for this renderer.
            return false;
        }

        var mesh = meshFilter.sharedMesh;


        var chunkID = getChunkID(meshRenderer.bounds.center);

        var instancedChunkCollection = instancedChunkCollections[chunkID];
        InstancedChunk instancedChunk = null;

        bool canInstanceMesh = true;

        if (!instancedChunkCollection.instancedChunks.TryGetValue(mesh, out instancedChunk))
        {
            foreach (var material in meshRenderer.sharedMaterials)
            {
                // Every shared material must carry the tag with value "On". A single material
                // without it sends the whole renderer down the non-instanced path.
                if (material.GetTag("ParkitectInstancing", false) != "On")
                {
                    canInstanceMesh = false;
                    break;
                }
            }
            if (canInstanceMesh)
            {
                instancedChunk = new InstancedChunk(mesh);
                instancedChunksList.Add(instancedChunk);
                instancedChunkCollection.instancedChunks.Add(mesh, instancedChunk);
            }
        }

        if (canInstanceMesh)
        {
            // Adds one instance per submesh, and the handles land on the ChunkedMesh.
            instancedChunk.add(chunkedMesh, meshRenderer, meshFilter);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the live read-only view built in Awake, not a snapshot.
    /// </summary>
    public ReadOnlyCollection<InstancedChunk> getChunks()
    {
        return instancedChunksListReadOnly;
    }

    /// <summary>
    /// The handle carries its own data slot, so no cell lookup is needed. The handle's index is
    /// kept current by swaps made in InstancedChunkData.remove.
    /// </summary>
    public void remove(MeshChunker.InstancedChunkHandle instancedChunkHandle)
    {
        instancedChunkHandle.instancedChunkData.remove(instancedChunkHandle);
    }

    /// <summary>
    /// Material slot i is paired with the submesh at index i. Each pair goes into the MeshChunk for
    /// that material in the cell. The source renderer is then disabled so only the merged mesh
    /// draws it. The chunk's layer follows the most recently added renderer.
    /// </summary>
    public void addMerged(ChunkedMesh chunkedMesh, MeshFilter meshFilter, MeshRenderer meshRenderer, GameObject rootObject)
    {
        var chunkID = getChunkID(meshRenderer.bounds.center);

        MeshChunkCollection meshChunkCollection = meshChunkCollections[chunkID];

        for (var i = 0; i < meshRenderer.sharedMaterials.Length; i++)
        {
            var material = meshRenderer.sharedMaterials[i];
            Mesh subMesh = meshFilter.sharedMesh.GetSubmesh(i);

            MeshChunk meshChunk = meshChunkCollection.getMeshChunk(material);
            meshChunk.setLayer(meshRenderer.gameObject.layer);

            var meshData = meshChunk.createMeshData(meshRenderer, subMesh);
            // The ChunkedMesh keeps every MeshData so each can later be passed to
            // remove(MeshData).
            chunkedMesh.meshDataEntries.Add(meshData);

            markChunkDirty(meshChunk);
        }
        meshRenderer.enabled = false;
    }

    /// <summary>
    /// Removes the entry now, but the merged mesh keeps the old geometry until the next late-update
    /// rebuild.
    /// </summary>
    public void remove(MeshData meshData)
    {
        meshData.meshChunk.removeMeshData(meshData);
        markChunkDirty(meshData.meshChunk);
    }

    /// <summary>
    /// HashSet.Add returns false for a chunk already present, so the queue holds each chunk at most
    /// once.
    /// </summary>
    public void markChunkDirty(MeshChunk meshChunk)
    {
        if (dirtyChunks.Add(meshChunk))
        {
            dirtyChunksQueue.Enqueue(meshChunk);
        }
    }

    /// <summary>
    /// Per-cell lookup from a source mesh to the instanced chunk that draws all copies of it in
    /// that cell.
    /// </summary>
    class InstancedChunkCollection
    {
        public Dictionary<Mesh, InstancedChunk> instancedChunks = new Dictionary<Mesh, InstancedChunk>();
    }

    /// <summary>
    /// Holds every instance of one mesh within one cell. There is one InstancedChunkData per
    /// submesh, and all of them share a single combined bounds used for culling and as the draw
    /// bounds.
    /// </summary>
    public class InstancedChunk
    {
        public InstancedChunk(Mesh mesh)
        {
            this.mesh = mesh;
        }

        /// <summary>
        /// Registers the renderer once per submesh of the chunk's mesh. The returned handles must
        /// all be removed to take the renderer out entirely.
        /// </summary>
        public void add(ChunkedMesh chunkedMesh, MeshRenderer renderer, MeshFilter meshFilter)
        {
            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                var handle = add(renderer, i);
                chunkedMesh.instancedChunkHandles.Add(handle);
            }
        }

        /// <summary>
        /// Submesh slots are created lazily up to the requested index, using the renderer's
        /// material at each index. Shadow mode, shadow receiving and layer come from whichever
        /// renderer first creates the slot.
        /// </summary>
        private MeshChunker.InstancedChunkHandle add(MeshRenderer renderer, int submeshIndex)
        {
            if (submeshIndex >= submeshInstancedChunkData.Count)
            {
                for (int i = submeshInstancedChunkData.Count; i <= submeshIndex; i++)
                {
                    var material = renderer.sharedMaterials[i];

                    Material instancingMaterial;

                    // The static cache gives each source material one shared copy with both
                    // instancing keywords enabled, reused by every chunk in every cell.
                    if (!instancingMaterialAssoc.TryGetValue(material, out instancingMaterial))
                    {
                        instancingMaterial = new Material(material);
                        instancingMaterial.EnableKeyword("PARKITECT_MANUAL_INSTANCING");
                        instancingMaterial.EnableKeyword("UNITY_PROCEDURAL_INSTANCING_ENABLED");
                        instancingMaterialAssoc.Add(material, instancingMaterial);
                    }

                    submeshInstancedChunkData.Add(new InstancedChunkData(this, mesh, i, instancingMaterial, renderer.shadowCastingMode, renderer.receiveShadows, renderer.gameObject.layer));
                }
            }

            return submeshInstancedChunkData[submeshIndex].add(renderer);
        }

        public void markDirty()
        {
            isDirty = true;
        }

        /// <summary>
        /// Returns early when no submesh slots exist. Bounds are recomputed only when something
        /// changed since the last frame. The chunk is drawn when its box is in the camera frustum,
        /// or when it is outside it but inside the shadow volume.
        /// </summary>
        public void render(Camera camera, Plane[] frustumPlanes, Plane[] shadowFrustumPlanes)
        {
            if (submeshInstancedChunkData.Count <= 0)
            {
                return;
            }

            if (isDirty)
            {
                bool hadFirst = false;

                foreach (var submesh in submeshInstancedChunkData)
                {
                    // The box is seeded from the first renderer found across all submeshes, so the
                    // previous or default bounds don't leak in. If every submesh is empty, bounds
                    // keeps its earlier value.
                    if (!hadFirst && submesh.instanceCount > 0)
                    {
                        bounds = submesh.renderers[0].bounds;
                        hadFirst = true;
                    }

                    for (int j = 0; j < submesh.instanceCount; j++)
                    {
                        // Reads each renderer's current bounds, so moved objects are picked up
                        // once updateTransform has marked the chunk dirty.
                        bounds.Encapsulate(submesh.renderers[j].bounds);
                    }
                }
                isDirty = false;
            }

            // isVisible reports camera-frustum visibility only. A chunk drawn just for its shadows
            // still reads false here.
            isVisible = GeometryUtility.TestPlanesAABB(frustumPlanes, bounds);

            // can't cull if the bounding box still casts shadows into the view
            if (!isVisible && !GeometryUtility.TestPlanesAABB(shadowFrustumPlanes, bounds))
            {
                return;
            }

            foreach (var submesh in submeshInstancedChunkData)
            {
                submesh.render(camera, frustumPlanes);
            }
        }

        /// <summary>
        /// Releases each submesh's GPU buffers and empties the slot list. After this, render
        /// returns immediately.
        /// </summary>
        public void Kill()
        {
            foreach (var submesh in submeshInstancedChunkData)
            {
                submesh.Kill();
            }
            submeshInstancedChunkData.Clear();
        }

        public Mesh mesh { get; private set; }
        public bool isVisible { get; private set; }
        public List<InstancedChunkData> submeshInstancedChunkData = new List<InstancedChunkData>();
        public Bounds bounds;
        private bool isDirty;

        /// <summary>
        /// Shared across all InstancedChunks and kept for the life of the process, so a material is
        /// copied at most once.
        /// </summary>
        private static Dictionary<Material, Material> instancingMaterialAssoc = new Dictionary<Material, Material>();
    }

    /// <summary>
    /// Packed per-submesh instance storage. Slots 0 to instanceCount-1 are live, and renderers,
    /// handles and the instancing data buffer all use the same slot index. CPU-side changes set
    /// buffersDirty, and the GPU upload waits until the next render.
    /// </summary>
    public class InstancedChunkData
    {
        public InstancedChunk instancedChunk { get; private set; }
        /// <summary>
        /// Initial slot count. resize doubles it, so 10 grows to 20, then 40.
        /// </summary>
        public int capacity = 10;

        public MeshRenderer[] renderers;
        public InstancedChunkHandle[] instancedChunkHandles;
        public int instanceCount;

        /// <summary>
        /// Indirect draw arguments: index count, instance count, start index, base vertex, and
        /// start instance, which stays 0.
        /// </summary>
        private uint[] args = new uint[5] { 0, 0, 0, 0, 0 };

        private DataBuffer<ParkitectInstancingData> instancingDataBuffer;

        public MaterialPropertyBlock materialPropertyBlock;
        private bool buffersDirty;

        private List<IDataBuffer> dataBuffers = new List<IDataBuffer>();

        private Mesh mesh;
        private int submeshIndex;
        private Material material;
        private ShadowCastingMode shadowCastingMode;
        private int layer;
        private bool receiveShadows;
        private ComputeBuffer argsBuffer;

        public InstancedChunkData(InstancedChunk instancedChunk, Mesh mesh, int submeshIndex, Material material, ShadowCastingMode shadowCastingMode, bool receiveShadows, int layer)
        {
            this.instancedChunk = instancedChunk;
            this.mesh = mesh;
            this.submeshIndex = submeshIndex;
            this.material = material;
            this.shadowCastingMode = shadowCastingMode;
            this.receiveShadows = receiveShadows;
            this.layer = layer;

            // One element of five uints, so 20 bytes.
            argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint),ComputeBufferType.IndirectArguments);
            materialPropertyBlock = new MaterialPropertyBlock();

            renderers = new MeshRenderer[capacity];
            instancedChunkHandles = new InstancedChunkHandle[capacity];

            // The stride comes from the sequential struct layout: two 64-byte matrices, four
            // 16-byte vectors and one 4-byte float give 196 bytes per instance.
            instancingDataBuffer = new DataBuffer<ParkitectInstancingData>(Shader.PropertyToID("ParkitectInstancingDataBuffer"), capacity, System.Runtime.InteropServices.Marshal.SizeOf(typeof(ParkitectInstancingData)));
            dataBuffers.Add(instancingDataBuffer);
        }

        /// <summary>
        /// The new instance takes slot instanceCount. Its transform and colors are written before
        /// the count increments. When full, for example at 10 of 10, capacity first grows to 20.
        /// </summary>
        public InstancedChunkHandle add(MeshRenderer renderer)
        {
            if (instanceCount >= capacity)
            {
                resize();
            }

            var instancedChunkHandle = new InstancedChunkHandle();
            instancedChunkHandle.instancedChunkData = this;
            instancedChunkHandle.index = instanceCount;

            updateTransform(instancedChunkHandle, renderer);
            instancedChunkHandles[instanceCount] = instancedChunkHandle;
            renderers[instanceCount] = renderer;
            this.updateProperties(instancedChunkHandle, renderer);

            instanceCount++;
            instancedChunk.markDirty();

            buffersDirty = true;

            return instancedChunkHandle;
        }

        /// <summary>
        /// Array.Resize keeps existing slots. Each data buffer drops its GPU buffer on resize, and
        /// the next bind allocates one at the new size.
        /// </summary>
        private void resize()
        {
            capacity *= 2;

            System.Array.Resize(ref instancedChunkHandles, capacity);
            System.Array.Resize(ref renderers, capacity);

            foreach (IDataBuffer dataBuffer in dataBuffers)
            {
                dataBuffer.resize(capacity);
            }
        }

        /// <summary>
        /// ParkitectInstancingData is a struct, so the slot is read, changed and written back. Both
        /// matrices are taken from the renderer's current transform.
        /// </summary>
        public void updateTransform(InstancedChunkHandle instancedChunkHandle, MeshRenderer renderer)
        {
            ParkitectInstancingData d = instancingDataBuffer.get(instancedChunkHandle.index);
            d.localToWorld = renderer.localToWorldMatrix;
            d.worldToLocal = renderer.worldToLocalMatrix;

            instancingDataBuffer.set(instancedChunkHandle.index, d);

            instancedChunk.markDirty();
            buffersDirty = true;
        }

        /// <summary>
        /// The renderer's property block is copied into the shared static block, and the four
        /// custom colors and light dimming are read into this instance's slot. The color values in
        /// that block are written directly, without a linear conversion.
        /// </summary>
        public void updateProperties(InstancedChunkHandle instancedChunkHandle, MeshRenderer renderer)
        {
            renderer.GetPropertyBlock(materialPropertyBlockStatic);

            ParkitectInstancingData d = instancingDataBuffer.get(instancedChunkHandle.index);
            d._CustomColor1 = materialPropertyBlockStatic.GetVector(customColor1ID);
            d._CustomColor2 = materialPropertyBlockStatic.GetVector(customColor2ID);
            d._CustomColor3 = materialPropertyBlockStatic.GetVector(customColor3ID);
            d._CustomColor4 = materialPropertyBlockStatic.GetVector(customColor4ID);

            d._LightDimming = materialPropertyBlockStatic.GetFloat(lightDimmingID);
            instancingDataBuffer.set(instancedChunkHandle.index, d);

            instancedChunk.markDirty();
            buffersDirty = true;
        }

        /// <summary>
        /// Swap-with-last removal keeps live slots contiguous. For example, with 5 instances,
        /// removing index 1 moves slot 4's data, renderer and handle into slot 1, sets that
        /// handle's index to 1, and leaves 4 live instances. With one instance left, only the count
        /// drops.
        /// </summary>
        public void remove(InstancedChunkHandle instancedChunkHandle)
        {
            if (instanceCount > 1)
            {
                // move the last instance into the freed slot

                foreach (IDataBuffer dataBuffer in dataBuffers)
                {
                    dataBuffer.move(instanceCount - 1, instancedChunkHandle.index);
                }

                renderers[instancedChunkHandle.index] = renderers[instanceCount - 1];
                instancedChunkHandles[instancedChunkHandle.index] = instancedChunkHandles[instanceCount - 1];
                instancedChunkHandles[instancedChunkHandle.index].index = instancedChunkHandle.index;
            }

            instanceCount--;
            instancedChunk.markDirty();

            buffersDirty = true;
        }

        /// <summary>
        /// Pending CPU changes are uploaded just before drawing. The draw covers only the given
        /// camera and is culled against the whole chunk's bounds. The frustum planes are not used
        /// here.
        /// </summary>
        public void render(Camera camera, Plane[] frustumPlanes)
        {
            if (instanceCount <= 0)
            {
                return;
            }

            if (buffersDirty)
            {
                updateBuffers();
                buffersDirty = false;
            }

            Graphics.DrawMeshInstancedIndirect(mesh, submeshIndex, material, instancedChunk.bounds, argsBuffer, 0, materialPropertyBlock, this.shadowCastingMode, this.receiveShadows, this.layer, camera, LightProbeUsage.BlendProbes);
        }

        /// <summary>
        /// The whole CPU array up to capacity is uploaded and attached to the property block.
        /// args[1] limits the draw to the live instanceCount, so slots past it are never drawn. A
        /// missing mesh zeroes the arguments, which draws nothing.
        /// </summary>
        private void updateBuffers()
        {
            foreach (IDataBuffer dataBuffer in dataBuffers)
            {
                dataBuffer.bind(materialPropertyBlock);
            }
            if (mesh != null)
            {
                args[0] = (uint)mesh.GetIndexCount(submeshIndex);
                args[1] = (uint)this.instanceCount;
                args[2] = (uint)mesh.GetIndexStart(submeshIndex);
                args[3] = (uint)mesh.GetBaseVertex(submeshIndex);
            }
            else
            {
                args[0] = args[1] = args[2] = args[3] = 0;
            }

            argsBuffer.SetData(args);
        }

        private void releaseBuffers()
        {
            foreach (IDataBuffer dataBuffer in dataBuffers)
            {
                dataBuffer.release();
            }
        }

        /// <summary>
        /// Frees both the per-instance data buffers and the indirect arguments buffer.
        /// </summary>
        public void Kill()
        {
            releaseBuffers();
            if (argsBuffer != null)
            {
                argsBuffer.Release();
            }
        }
    }

    /// <summary>
    /// Sequential layout keeps the field order and size the same as the shader-side struct the
    /// compute buffer is read as. Reordering fields changes what the GPU reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct ParkitectInstancingData
    {
        public Matrix4x4 localToWorld;
        public Matrix4x4 worldToLocal;
        public Vector4 _CustomColor1;
        public Vector4 _CustomColor2;
        public Vector4 _CustomColor3;
        public Vector4 _CustomColor4;
        public float _LightDimming;
    }

    /// <summary>
    /// Lets InstancedChunkData move, resize, upload and free all per-instance buffers without
    /// knowing their element types.
    /// </summary>
    private interface IDataBuffer
    {
        void move(int fromIndex, int toIndex);
        void bind(MaterialPropertyBlock materialPropertyBlock);
        void release();
        void resize(int capacity);
    }

    /// <summary>
    /// The CPU array is the source of truth. The GPU buffer is created lazily on bind and dropped
    /// on resize or release.
    /// </summary>
    private class DataBuffer<T> : IDataBuffer
    {
        private T[] dataArray;
        private ComputeBuffer computeBuffer;
        private int stride;
        private int bufferNameID;

        public DataBuffer(int bufferNameID, int capacity, int stride)
        {
            this.bufferNameID = bufferNameID;
            this.stride = stride;
            this.dataArray = new T[capacity];
        }

        public void set(int index, T data)
        {
            this.dataArray[index] = data;
        }

        public T get(int index)
        {
            return dataArray[index];
        }

        public void move(int fromIndex, int toIndex)
        {
            this.dataArray[toIndex] = this.dataArray[fromIndex];
        }

        public void bind(MaterialPropertyBlock materialPropertyBlock)
        {
            if (computeBuffer == null)
            {
                // Sized to the array length, meaning capacity rather than live count, so it
                // matches dataArray until the next resize.
                computeBuffer = new ComputeBuffer(dataArray.Length, stride);
            }

            computeBuffer.SetData(dataArray);
            materialPropertyBlock.SetBuffer(bufferNameID, computeBuffer);
        }

        public void release()
        {
            if (computeBuffer != null)
            {
                computeBuffer.Release();
                computeBuffer = null;
            }
        }

        /// <summary>
        /// The old GPU buffer no longer matches the array length, so it is released, and bind
        /// creates a new one.
        /// </summary>
        public void resize(int capacity)
        {
            System.Array.Resize(ref dataArray, capacity);
            release();
        }
    }

    /// <summary>
    /// A slot index can change when another instance in the same data is removed by swap, so
    /// callers keep the handle, never a raw index.
    /// </summary>
    public class InstancedChunkHandle
    {
        public InstancedChunkData instancedChunkData;
        public int index;

        public void updateProperties(MeshRenderer renderer)
        {
            instancedChunkData.updateProperties(this, renderer);
        }

        public void updateTransform(MeshRenderer renderer)
        {
            instancedChunkData.updateTransform(this, renderer);
        }
    }

    /// <summary>
    /// Per-cell lookup from material to the merged mesh chunk, with each chunk created on first
    /// request.
    /// </summary>
    class MeshChunkCollection
    {
        public MeshChunk getMeshChunk(Material material)
        {
            MeshChunk meshChunk = null;

            if (!materialMeshChunkAssoc.TryGetValue(material, out meshChunk))
            {
                meshChunk = new MeshChunk(material);
                materialMeshChunkAssoc.Add(material, meshChunk);
            }

            return meshChunk;
        }

        /// <summary>
        /// Destroys each chunk's combined mesh. The chunks' GameObjects are not destroyed here.
        /// </summary>
        public void Kill()
        {
            foreach (var meshChunk in materialMeshChunkAssoc.Values)
            {
                meshChunk.Kill();
            }
        }

        public Dictionary<Material, MeshChunk> materialMeshChunkAssoc = new Dictionary<Material, MeshChunk>();
    }

    /// <summary>
    /// One GameObject with a MeshRenderer and MeshFilter drawing the concatenated world-space
    /// geometry of every MeshData that uses one material in one cell. The material is whatever
    /// getUVColorVersionOfMaskedShader returns for the source. materialRequiresCustomUVs records
    /// the masked check so rebuild knows to emit color UV channels.
    /// </summary>
    public class MeshChunk
    {
        public MeshChunk(Material material)
        {
            materialRequiresCustomUVs = CustomColorsUtility.isMaskedRecolorableShader(material);
            this.material = CustomColorsUtility.getUVColorVersionOfMaskedShader(material);
            gameObject = new GameObject("MeshChunk " + material.name);
            var meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = this.material;
            meshFilter = gameObject.AddComponent<MeshFilter>();
            mesh = new Mesh();
            mesh.name = "MeshChunkerMesh";
            meshFilter.sharedMesh = mesh;
        }

        public void setLayer(int layer)
        {
            gameObject.layer = layer;
        }

        private Vector3 ColorToVector3(Color color) => new Vector3(color.r, color.g, color.b);

        /// <summary>
        /// Concatenates all entries into the MeshChunker's scratch lists, shifting each entry's
        /// indices by the vertices already added. For example, after a 4-vertex entry, the next
        /// entry's index 0 becomes 4. For masked materials, every vertex of an entry gets that
        /// entry's four linear colors in UV channels 1 to 4, with black used for missing colors.
        /// </summary>
        public void rebuild(MeshChunker meshChunker)
        {
            meshChunker.vertices.Clear();
            meshChunker.normals.Clear();
            meshChunker.indizes.Clear();
            meshChunker.uvs.Clear();
            meshChunker.uvsCustomColor1.Clear();
            meshChunker.uvsCustomColor2.Clear();
            meshChunker.uvsCustomColor3.Clear();
            meshChunker.uvsCustomColor4.Clear();
            meshChunker.objectPositions.Clear();
            meshChunker.colors.Clear();

            int maxCustomColorLength = 0;

            foreach (MeshData meshData in meshDataEntries)
            {
                int indexOffset = meshChunker.vertices.Count;

                meshChunker.vertices.AddRange(meshData.vertices);
                meshChunker.normals.AddRange(meshData.normals);
                foreach (int index in meshData.indizes)
                {
                    meshChunker.indizes.Add(index + indexOffset);
                }

                meshChunker.uvs.AddRange(meshData.uvs);

                if (materialRequiresCustomUVs)
                {
                    Color[] customColors = meshData.customColorsLinear;
                    Vector3 customColor1 = ColorToVector3(customColors.Length > 0 ? customColors[0] : Color.black);
                    Vector3 customColor2 = ColorToVector3(customColors.Length > 1 ? customColors[1] : Color.black);
                    Vector3 customColor3 = ColorToVector3(customColors.Length > 2 ? customColors[2] : Color.black);
                    Vector3 customColor4 = ColorToVector3(customColors.Length > 3 ? customColors[3] : Color.black);

                    // Tracks the largest color count in any entry, so only the channels some entry
                    // fills are written.
                    maxCustomColorLength = Math.Max(maxCustomColorLength, customColors.Length);

                    for (int i = 0; i < meshData.vertices.Count; i++)
                    {
                        meshChunker.uvsCustomColor1.Add(customColor1);
                        meshChunker.uvsCustomColor2.Add(customColor2);
                        meshChunker.uvsCustomColor3.Add(customColor3);
                        meshChunker.uvsCustomColor4.Add(customColor4);
                    }
                }

                meshChunker.colors.AddRange(meshData.colors);
            }
            

            // UInt16.MaxValue is 65535, so a chunk with, for example, 70000 vertices needs 32-bit
            // indices.
            if (meshChunker.vertices.Count > UInt16.MaxValue)
            {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
            else
            {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt16;
            }

            mesh.Clear();
            mesh.SetVertices(meshChunker.vertices);
            mesh.SetTriangles(meshChunker.indizes, 0);
            mesh.SetNormals(meshChunker.normals);
            mesh.SetUVs(0, meshChunker.uvs);

            // Channels are written in order up to the largest count. For example, a maximum of 2
            // sets UV1 and UV2 only.
            if (maxCustomColorLength > 0)
            {
                mesh.SetUVs(1, meshChunker.uvsCustomColor1);
                if (maxCustomColorLength > 1)
                {
                    mesh.SetUVs(2, meshChunker.uvsCustomColor2);
                }
                if (maxCustomColorLength > 2)
                {
                    mesh.SetUVs(3, meshChunker.uvsCustomColor3);
                }
                if (maxCustomColorLength > 3)
                {
                    mesh.SetUVs(4, meshChunker.uvsCustomColor4);
                }
            }

            // Every MeshData pads its colors to its vertex count, so when this list is non-empty
            // it lines up with the vertices.
            if (meshChunker.colors.Count > 0)
            {
                mesh.SetColors(meshChunker.colors);
            }
        }

        /// <summary>
        /// Captures the renderer's current world transform, so later moves of the renderer are not
        /// reflected. The caller must mark the chunk dirty for the geometry to appear.
        /// </summary>
        public MeshData createMeshData(MeshRenderer meshRenderer, Mesh mesh)
        {
            MeshData d = new MeshData(
                this,
                meshRenderer,
                mesh,
                meshRenderer.localToWorldMatrix,
                CustomColorsUtility.isRecolorableShader(material),
                CustomColorsUtility.isMaskedRecolorableShader(material));

            meshDataEntries.Add(d);

            return d;
        }

        /// <summary>
        /// Removes by reference; a MeshData not in this chunk is ignored.
        /// </summary>
        public void removeMeshData(MeshData meshData)
        {
            meshDataEntries.Remove(meshData);
        }

        public void Kill()
        {
            Destroy(mesh);
        }

        private MeshFilter meshFilter;
        private Material material;
        private GameObject gameObject;
        private Mesh mesh;
        private List<MeshData> meshDataEntries = new List<MeshData>();
        private bool materialRequiresCustomUVs;
    }

    /// <summary>
    /// World-space copy of one submesh, baked with the transform captured at creation. It also
    /// carries linearized custom colors, which rebuild turns into per-vertex UV data.
    /// </summary>
    public class MeshData
    {
        public MeshData(MeshChunk meshChunk, MeshRenderer meshRenderer, Mesh mesh, Matrix4x4 transform, bool supportCustomColors, bool supportMaskedCustomColors)
        {
            objectPosition = transform.MultiplyPoint(Vector3.zero);
            this.meshChunk = meshChunk;
            this.meshRenderer = meshRenderer;
            this.mesh = mesh;
            this.transform = transform;
            this.supportCustomColors = supportCustomColors;
            this.supportMaskedCustomColors = supportMaskedCustomColors;
            vertices = new List<Vector3>(mesh.vertexCount);
            normals = new List<Vector3>(mesh.vertexCount);
            // The mesh passed in is already a single submesh, so submesh 0's index count sizes the
            // list.
            indizes = new List<int>((int)mesh.GetIndexCount(0));
            uvs = new List<Vector2>(mesh.vertexCount);
            colors = new List<Color>(mesh.vertexCount);
            updateMeshData();
        }

        /// <summary>
        /// The Get* calls refill the existing lists. Vertices and normals are then moved into world
        /// space with the stored transform, not the renderer's current one. Custom colors are
        /// resolved only when the material is recolorable and a provider is found up the hierarchy.
        /// </summary>
        public void updateMeshData()
        {
            mesh.GetVertices(vertices);
            mesh.GetNormals(normals);
            mesh.GetTriangles(indizes, 0);
            mesh.GetUVs(0, uvs);
            mesh.GetColors(colors);

            for (int i = 0; i < vertices.Count; i++)
            {
                vertices[i] = transform.MultiplyPoint(vertices[i]);
                normals[i] = transform.MultiplyVector(normals[i]);
            }

            if (supportCustomColors)
            {
                var customColorsProvider = this.meshRenderer.GetComponentInParent<CustomColorsAbstract>();
                if (customColorsProvider != null)
                {
                    Color[] customColors = customColorsProvider.getColors();
                    if (customColors != null && customColors.Length > 0)
                    {
                        customColorsLinear = new Color[customColors.Length];
                        for (int i = 0; i < customColors.Length; i++)
                        {
                            // .linear converts each provider color from gamma to linear space
                            // before it is stored or used as a tint.
                            customColorsLinear[i] = customColors[i].linear;
                        }

                        // Non-masked recolorable meshes mark recolorable vertices by UV position.
                        // The texture is treated as a 16×16 grid, and the bottom-right 2×2 cells
                        // pick a slot: (15,0) is color 0, (14,0) is color 1, (15,1) is color 2,
                        // and (14,1) is color 3. For example, uv (0.95, 0.03) gives xBlock 15 and
                        // yBlock 0, so color 0.
                        if (!supportMaskedCustomColors)
                        {
                            for (int i = 0; i < uvs.Count; i++)
                            {
                                var uv = uvs[i];

                                bool foundCustomColor = false;

                                int xBlock = Mathf.FloorToInt((uv.x * 16.0f));
                                if (xBlock >= 14)
                                {
                                    int yBlock = Mathf.FloorToInt((uv.y * 16.0f));
                                    if (yBlock <= 1)
                                    {
                                        // A vertex in the corner region whose slot has no provided
                                        // color is tinted white, and its UV is still zeroed.
                                        Color originalColor = Color.white;
                                        if (xBlock >= 15 && yBlock <= 0 && customColorsLinear.Length > 0)
                                        {
                                            originalColor = customColorsLinear[0];
                                            foundCustomColor = true;
                                        }
                                        else if (xBlock == 14 && yBlock <= 0 && customColorsLinear.Length > 1)
                                        {
                                            originalColor = customColorsLinear[1];
                                            foundCustomColor = true;
                                        }
                                        else if (xBlock >= 15 && yBlock == 1 && customColorsLinear.Length > 2)
                                        {
                                            originalColor = customColorsLinear[2];
                                            foundCustomColor = true;
                                        }
                                        else if (xBlock == 14 && yBlock == 1 && customColorsLinear.Length > 3)
                                        {
                                            originalColor = customColorsLinear[3];
                                            foundCustomColor = true;
                                        }

                                        // A mesh without vertex colors has a shorter list. Because
                                        // i rises one step at a time and at most one color is
                                        // appended per vertex, appending keeps colors aligned with
                                        // vertex indices.
                                        if (i >= colors.Count)
                                        {
                                            colors.Add(originalColor);
                                        }
                                        else
                                        {
                                            colors[i] *= originalColor;
                                        }
                                        
                                        // Zeroes the UV so it no longer points at the colored
                                        // corner region.
                                        uvs[i] = Vector2.zero;
                                    }
                                }

                                // Vertices outside the corner region, or in it without a matching
                                // slot, still need a color entry when the list is short. White
                                // leaves the vertex untinted.
                                if (!foundCustomColor && i >= colors.Count)
                                {
                                    colors.Add(Color.white);
                                }
                            }
                        }
                    }
                }
            }

            // Covers entries that skipped the UV loop, so rebuild can always concatenate colors in
            // step with vertices.
            if (colors.Count != vertices.Count)
            {
                for (int i = colors.Count; i < vertices.Count; i++)
                {
                    colors.Add(Color.white);
                }
            }
        }

        public MeshChunk meshChunk { get; private set; }
        public List<Vector3> vertices { get; private set; }
        public List<Vector3> normals { get; private set; }
        public List<int> indizes { get; private set; }
        public List<Vector2> uvs { get; private set; }
        public List<Color> colors { get; private set; }
        public Vector3 objectPosition { get; private set; }
        /// <summary>
        /// Defaults to empty so rebuild's length checks fall back to black when no provider or
        /// colors exist.
        /// </summary>
        public Color[] customColorsLinear { get; private set; } = new Color[] { };

        private MeshRenderer meshRenderer;
        private Mesh mesh;
        private Matrix4x4 transform;
        private bool supportCustomColors;
        private bool supportMaskedCustomColors;
    }

    /// <summary>
    /// Set once in Awake and shared by every MeshChunker and nested class.
    /// </summary>
    private static int[] customColorIDs;
    private static int localToWorldBufferID;
    private static int worldToLocalBufferID;

    /// <summary>
    /// Scratch block reused by every updateProperties call to read renderer property blocks without
    /// allocating.
    /// </summary>
    private static MaterialPropertyBlock materialPropertyBlockStatic;
    private static int customColor1ID;
    private static int customColor2ID;
    private static int customColor3ID;
    private static int customColor4ID;
    private static int lightDimmingID;

    /// <summary>
    /// Scratch buffers reused by every MeshChunk.rebuild. They are cleared at the start of each
    /// rebuild, so contents are valid only during one rebuild.
    /// </summary>
    private List<Vector3> vertices = new List<Vector3>();
    private List<Vector3> normals = new List<Vector3>();
    private List<int> indizes = new List<int>();
    private List<Vector2> uvs = new List<Vector2>();
    private List<Vector3> uvsCustomColor1 = new List<Vector3>();
    private List<Vector3> uvsCustomColor2 = new List<Vector3>();
    private List<Vector3> uvsCustomColor3 = new List<Vector3>();
    private List<Vector3> uvsCustomColor4 = new List<Vector3>();
    private List<Vector3> objectPositions = new List<Vector3>();
    private List<Color> colors = new List<Color>();
}
