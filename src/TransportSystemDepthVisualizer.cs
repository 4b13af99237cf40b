/*
 * Shows how deep each underground transport block lies by drawing one GPU-instanced mesh per
 * block, scaled vertically by the distance from the block's top side to the terrain above. Blocks
 * arrive from the park's list on enable and through add and remove events afterwards. Each change
 * edits a CPU list of matrices and marks it dirty, and LateUpdate rebuilds the GPU buffers once
 * before drawing. OnDisable unsubscribes, releases the buffers and clears all state, so
 * re-enabling rebuilds from the park.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

public class TransportSystemDepthVisualizer : MonoBehaviour
{
    public Mesh mesh;
    public Material material;

    /// <summary>
    /// Fixed 1000-unit box at the origin, used as the draw call's culling bounds.
    /// </summary>
    private Bounds bounds = new Bounds(Vector3.zero, Vector3.one * 1000);
    
    /// <summary>
    /// Indirect draw arguments: index count, instance count, index start, base vertex and start
    /// instance, the last left at 0.
    /// </summary>
    private uint[] args = new uint[5];
    private ComputeBuffer argsBuffer;
    
    private MaterialPropertyBlock materialPropertyBlock;

    
    private ComputeBuffer instancingDataBuffer;
    private List<InstancingData> instancingData = new List<InstancingData>();

    /// <summary>
    /// Parallel to instancingData: the handle at each position records which block owns that
    /// matrix, so a removal can move the last entry into the gap.
    /// </summary>
    private List<InstancingDataHandle> instancingDataHandles = new List<InstancingDataHandle>();
    private Dictionary<TransportSystem, InstancingDataHandle> transportSystemDataHandleAssoc = new Dictionary<TransportSystem, InstancingDataHandle>();

    private struct InstancingData
    {
        public Matrix4x4 localToWorld;
    }
    
    private class InstancingDataHandle
    {
        public TransportSystem transportSystem;
        public int index;
    }
    
    private bool dirty = true;
    
    public void Awake()
    {
        materialPropertyBlock = new MaterialPropertyBlock();
        argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
    }
    
    public void LateUpdate()
    {
        if (dirty)
        {
            dirty = false;
            updateBuffers();
        }

        // Drawn only for Camera.main, without shadows.
        if (instancingData.Count > 0)
            Graphics.DrawMeshInstancedIndirect(mesh, 0, material, bounds, argsBuffer, 0, materialPropertyBlock, ShadowCastingMode.Off, false, 0, Camera.main, LightProbeUsage.BlendProbes);
    }

    private void updateBuffers()
    {
        if (instancingDataBuffer != null)
            instancingDataBuffer.Release();
        instancingDataBuffer = null;

        if (instancingData.Count == 0)
            return;
        
        // A stride of 16 floats matches the single Matrix4x4 in InstancingData, and the buffer is
        // rebuilt at the exact count after each change.
        instancingDataBuffer = new ComputeBuffer(instancingData.Count, 16 * sizeof(float));
        instancingDataBuffer.SetData(instancingData.ToArray());
        
        materialPropertyBlock.SetBuffer("InstancingDataBuffer", instancingDataBuffer);

        args[0] = mesh.GetIndexCount(0);
        args[1] = (uint)instancingData.Count;
        args[2] = mesh.GetIndexStart(0);
        args[3] = mesh.GetBaseVertex(0);
        argsBuffer.SetData(args);
    }
    
    public void OnEnable()
    {
        // Awake creates the args buffer for the first enable; later enables recreate it because
        // OnDisable releases it.
        if (argsBuffer == null)
            argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
        EventManager.Instance.OnTransportSystemAdded += addTransportSystem;
        EventManager.Instance.OnTransportSystemRemoved += removeTransportSystem;

        foreach (var transportSystem in GameController.Instance.park.getTransportSystems())
        {
            addTransportSystem(transportSystem);
        }
    }

    private void addTransportSystem(TransportSystem transportSystem)
    {
        float terrainHeight = GameController.Instance.park.getHeightAt(transportSystem.centerPosition);
        
        Vector3 position = transportSystem.centerPosition;
        position.y += transportSystem.getLocalTopSideY(Vector3.zero);
        
        // Example: terrain height 5 and a block top at 2 give height 3 and a y scale of 2.99. A
        // block whose top is at or above the terrain adds nothing.
        float height = terrainHeight - position.y;
        if (height <= 0)
        {
            return;
        }
        
        dirty = true;
        
        var data = new InstancingData();
        data.localToWorld = Matrix4x4.TRS(position, Quaternion.identity, new Vector3(1f, height-0.01f, 1f));
        instancingData.Add(data);

        var instancingHandle = new InstancingDataHandle();
        instancingHandle.transportSystem = transportSystem;
        instancingHandle.index = instancingData.Count - 1;
        transportSystemDataHandleAssoc.Add(transportSystem, instancingHandle);
        instancingDataHandles.Add(instancingHandle);
    }

    private void removeTransportSystem(TransportSystem transportSystem)
    {
        if (!transportSystemDataHandleAssoc.TryGetValue(transportSystem, out var instancingHandle))
        {
            return;
        }

        dirty = true;
        
        // Swap-remove: with three instances, removing index 0 moves the last handle and matrix
        // into slot 0 and sets that handle's index to 0, then trims the last slot. Removing the
        // last instance just trims.
        if (instancingHandle.index < instancingData.Count - 1)
        {
            var handleEnd = instancingDataHandles.Last();
            var dataEnd = instancingData[instancingData.Count - 1];
                
            handleEnd.index = instancingHandle.index;
            instancingDataHandles[instancingHandle.index] = handleEnd;
            instancingData[instancingHandle.index] = dataEnd;
        }
        
        instancingDataHandles.RemoveAt(instancingDataHandles.Count - 1);
        instancingData.RemoveAt(instancingData.Count - 1);
    }
    
    private void OnDisable()
    {
        EventManager.Instance.OnTransportSystemAdded -= addTransportSystem;
        EventManager.Instance.OnTransportSystemRemoved -= removeTransportSystem;
        
        if (instancingDataBuffer != null)
            instancingDataBuffer.Release();
        argsBuffer.Release();
        argsBuffer = null;
        instancingDataHandles.Clear();
        transportSystemDataHandleAssoc.Clear();
        instancingData.Clear();
        dirty = true;
    }
}
