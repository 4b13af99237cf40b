/*
 * Draws one box-like instance per registered block with indirect instanced rendering, each
 * stretched vertically from the lowest height of the terrain patch under it up to the block's
 * center. Per-instance matrices live in a packed list. A dictionary maps each block to a handle
 * holding its list index, and removal moves the last entry into the freed slot so the list stays
 * dense. Any add, update or remove only sets blockDirty, so LateUpdate re-uploads the GPU buffer
 * at most once per frame before drawing. OnEnable must run before setRenderOffset, because it
 * creates the property block that call writes to.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlueprintBuilderDepthVisualizer : MonoBehaviour
{
	public Mesh blockMesh;
	public Material material;
	public Material depthOnlyMaterial;

	/// <summary>
	/// The draw calls are culled against this fixed box of 1000 units around the origin rather than
	/// against the instances' real extents.
	/// </summary>
	private Bounds bounds = new Bounds(Vector3.zero, Vector3.one * 1000.0f);
	/// <summary>
	/// Indirect draw arguments: index count, instance count, index start, base vertex and start
	/// instance. The last one is never written, so it stays 0.
	/// </summary>
	private uint[] blockArgs = new uint[5];
	private int instancingDataBufferId;
	private int renderOffsetId;
	private ComputeBuffer blockArgsBuffer;

	private List<InstancingData> blockInstancingData = new List<InstancingData>();
	/// <summary>
	/// Kept parallel to blockInstancingData: the handle at position i belongs to the data at
	/// position i, which the swap in removeBlock relies on.
	/// </summary>
	private List<BlockInstancingDataHandle> blockInstancingDataHandles = new List<BlockInstancingDataHandle>();
	private Dictionary<Block, BlockInstancingDataHandle> blockDataHandleAssoc = new Dictionary<Block, BlockInstancingDataHandle>();
	private bool blockDirty = true;

	private MaterialPropertyBlock blockMaterialPropertyBlock;

	private ComputeBuffer blockInstancingDataBuffer;

	public void OnEnable()
	{
		blockMaterialPropertyBlock = new MaterialPropertyBlock();
		blockArgsBuffer = new ComputeBuffer(1, blockArgs.Length * sizeof(uint), ComputeBufferType.IndirectArguments);

		instancingDataBufferId = Shader.PropertyToID("InstancingDataBuffer");
		renderOffsetId = Shader.PropertyToID("renderOffset");
	}

	public void setRenderOffset(Vector3 renderOffset)
	{
		blockMaterialPropertyBlock.SetVector(renderOffsetId, renderOffset);
	}

	public void LateUpdate()
	{
		if (blockDirty)
		{
			// The flag is cleared before the rebuild, so a change made later in the frame is
			// picked up on the next LateUpdate.
			blockDirty = false;
			updateBlockBuffers();
		}

		if (blockInstancingData.Count > 0)
		{
			// Both passes share the args buffer and property block, so they draw the same
			// instances with the same render offset, first with depthOnlyMaterial and then with
			// material.
			Graphics.DrawMeshInstancedIndirect(blockMesh, 0, depthOnlyMaterial, bounds, blockArgsBuffer, 0, blockMaterialPropertyBlock, UnityEngine.Rendering.ShadowCastingMode.Off, false, 0, Camera.main, UnityEngine.Rendering.LightProbeUsage.BlendProbes);
			Graphics.DrawMeshInstancedIndirect(blockMesh, 0, material, bounds, blockArgsBuffer, 0, blockMaterialPropertyBlock, UnityEngine.Rendering.ShadowCastingMode.Off, false, 0, Camera.main, UnityEngine.Rendering.LightProbeUsage.BlendProbes);
		}
	}

	private void updateBlockBuffers()
	{
		// The instance count can change between rebuilds, so the old buffer is released and a new
		// one is sized to the current count. When the list is empty the buffer stays null, and
		// LateUpdate skips drawing because Count is 0.
		blockInstancingDataBuffer?.Release();
		blockInstancingDataBuffer = null;
		if (blockInstancingData.Count == 0)
		{
			return;
		}

		blockInstancingDataBuffer = new ComputeBuffer(blockInstancingData.Count, System.Runtime.InteropServices.Marshal.SizeOf<InstancingData>());
		blockInstancingDataBuffer.SetData(blockInstancingData.ToArray());

		blockMaterialPropertyBlock.SetBuffer(instancingDataBufferId, blockInstancingDataBuffer);

		// The arguments come from submesh 0, which is the only submesh the draw calls render.
		blockArgs[0] = (uint)blockMesh.GetIndexCount(0);
		blockArgs[1] = (uint)blockInstancingData.Count;
		blockArgs[2] = (uint)blockMesh.GetIndexStart(0);
		blockArgs[3] = (uint)blockMesh.GetBaseVertex(0);
		blockArgsBuffer.SetData(blockArgs);
	}

	public void addOrUpdateBlock(Block block)
	{
		// A block with no terrain under it, or one not above the patch's lowest point, is dropped
		// from rendering instead of being added.
		var landPatch = GameController.Instance.park.getTerrain(block.transform.position);
		if (landPatch == null)
		{
			removeBlock(block);
			return;
		}

		var lowestPosY = landPatch.getLowestHeight();
		// Example: a center y of 3.5 over a patch whose lowest height is 1.0 gives a height of
		// 2.5, which becomes the matrix's y scale.
		var blockHeight = block.centerPosition.y - lowestPosY;
		if (blockHeight <= 0.0f)
		{
			removeBlock(block);
			return;
		}

		blockDirty = true;

		InstancingData instancingData;
		BlockInstancingDataHandle handle;
		if (blockDataHandleAssoc.TryGetValue(block, out handle))
		{
			// InstancingData is a struct, so this is a copy, and it is written back into the list
			// at the end of the method.
			instancingData = blockInstancingData[handle.index];
		}
		else
		{
			instancingData = new InstancingData();
			blockInstancingData.Add(instancingData);

			handle = new BlockInstancingDataHandle();
			handle.block = block;
			handle.index = blockInstancingData.Count - 1;
			blockDataHandleAssoc.Add(block, handle);
			blockInstancingDataHandles.Add(handle);
		}

		// Translation uses transform.position, not centerPosition, and the rotation is ignored, so
		// every instance stays axis-aligned.
		var localToWorldMatrix = Matrix4x4.TRS(block.transform.position, Quaternion.identity, new Vector3(1.0f, blockHeight, 1.0f));
		instancingData.localToWorld = localToWorldMatrix;
		blockInstancingData[handle.index] = instancingData;
	}

	public void removeBlock(Block block)
	{
		BlockInstancingDataHandle blockInstancingDataHandle;
		if (!blockDataHandleAssoc.TryGetValue(block, out blockInstancingDataHandle))
		{
			return;
		}

		blockDirty = true;

		//Replace the removed instancing data block by the last instancing data block
		if (blockInstancingDataHandle.index < blockInstancingData.Count - 1)
		{
			// Example with 4 entries, removing index 1: the handle at index 3 is set to index 1,
			// and its data is copied to slot 1. The last slots are then dropped below. If the
			// removed entry is already last, only the drop happens.
			BlockInstancingDataHandle modifiedHandle = blockInstancingDataHandles[blockInstancingDataHandles.Count - 1];
			InstancingData instancingData = blockInstancingData[blockInstancingData.Count - 1];
			modifiedHandle.index = blockInstancingDataHandle.index;
			blockInstancingDataHandles[blockInstancingDataHandle.index] = modifiedHandle;
			blockInstancingData[blockInstancingDataHandle.index] = instancingData;
		}

		// Completely remove the block instancing data and its handle
		blockDataHandleAssoc.Remove(block);
		// After the swap the last slot holds a duplicate or the removed entry, so trimming the
		// tail removes exactly one element from each list.
		blockInstancingDataHandles.RemoveAt(blockInstancingDataHandles.Count - 1);
		blockInstancingData.RemoveAt(blockInstancingData.Count - 1);
	}

	private void OnDisable()
	{
		// Clears all block registrations and sets blockDirty. The args buffer is recreated in
		// OnEnable, and the data buffer is rebuilt once blocks are added again.
		blockInstancingDataBuffer?.Release();
		blockArgsBuffer?.Release();
		blockInstancingDataHandles?.Clear();
		blockInstancingData?.Clear();
		blockDataHandleAssoc?.Clear();
		blockDirty = true;
	}

	/// <summary>
	/// Marshal.SizeOf of this struct (one Matrix4x4) is the stride of the per-instance GPU buffer.
	/// </summary>
	private struct InstancingData
	{
		public Matrix4x4 localToWorld;
	}

	/// <summary>
	/// A class rather than a struct, so changing index through the list entry is also seen through
	/// the dictionary entry for the same block.
	/// </summary>
	private class BlockInstancingDataHandle
	{
		public Block block;
		public int index;
	}
}
