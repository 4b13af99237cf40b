/*
 * Draws many copies of one mesh with indirect GPU instancing, feeding the material random ring
 * positions and four per-instance color buffers. UpdateBuffers rebuilds every buffer whenever the
 * instance count or submesh index differs from the values it last used, and the slider and the
 * horizontal axis change that count. Update issues one indirect draw each frame. OnDisable
 * releases all buffers and resets the cached count so the next Update rebuilds them.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class CBufferTest : MonoBehaviour
{
	private void Start()
	{
		// The buffer holds five uints of 4 bytes each: index count, instance count, start index,
		// base vertex and start instance. Start instance is never set and stays 0.
		this.argsBuffer = new ComputeBuffer(1, this.args.Length * 4, ComputeBufferType.IndirectArguments);
		this.UpdateBuffers();
	}

	private void Update()
	{
		// Comparing against the cached values makes any change to the count or submesh trigger a
		// full rebuild.
		if (this.cachedInstanceCount != this.instanceCount || this.cachedSubMeshIndex != this.subMeshIndex)
		{
			this.UpdateBuffers();
		}
		if (Input.GetAxisRaw("Horizontal") != 0f)
		{
			// Each frame the axis adds up to 40000 instances per unit of input, clamped to
			// 1..5,000,000, the same range as the slider.
			this.instanceCount = (int)Mathf.Clamp((float)this.instanceCount + Input.GetAxis("Horizontal") * 40000f, 1f, 5000000f);
		}
		Graphics.DrawMeshInstancedIndirect(this.instanceMesh, this.subMeshIndex, this.instanceMaterial, new Bounds(Vector3.zero, new Vector3(100f, 100f, 100f)), this.argsBuffer, 0, null, ShadowCastingMode.On, true, 0, null, LightProbeUsage.BlendProbes);
	}

	private void OnGUI()
	{
		GUI.Label(new Rect(265f, 25f, 200f, 30f), "Instance Count: " + this.instanceCount.ToString());
		this.instanceCount = (int)GUI.HorizontalSlider(new Rect(25f, 20f, 200f, 30f), (float)this.instanceCount, 1f, 5000000f);
	}

	private void UpdateBuffers()
	{
		if (this.instanceMesh != null)
		{
			// Clamping keeps the index inside the mesh: with 3 submeshes, 5 becomes 2 and -1
			// becomes 0.
			this.subMeshIndex = Mathf.Clamp(this.subMeshIndex, 0, this.instanceMesh.subMeshCount - 1);
		}
		if (this.positionBuffer != null)
		{
			this.positionBuffer.Release();
		}
		// Stride 16 is one Vector4 of four floats, and the buffer is recreated because its size
		// follows instanceCount.
		this.positionBuffer = new ComputeBuffer(this.instanceCount, 16);
		Vector4[] positions = new Vector4[this.instanceCount];
		for (int i = 0; i < this.instanceCount; i++)
		{
			float angle = UnityEngine.Random.Range(0f, 6.2831855f);
			float radius = UnityEngine.Random.Range(20f, 100f);
			float y = UnityEngine.Random.Range(-2f, 2f);
			float w = UnityEngine.Random.Range(0.05f, 0.25f);
			// Instances lie on a flat ring with angle 0..2π, distance 20..100 from the origin on
			// x/z and height -2..2. The fourth component is drawn from 0.05..0.25.
			positions[i] = new Vector4(Mathf.Sin(angle) * radius, y, Mathf.Cos(angle) * radius, w);
		}
		this.positionBuffer.SetData(positions);
		this.instanceMaterial.SetBuffer("positionBuffer", this.positionBuffer);
		if (this.colorBuffer1 != null)
		{
			this.colorBuffer1.Release();
		}
		if (this.colorBuffer2 != null)
		{
			this.colorBuffer2.Release();
		}
		if (this.colorBuffer3 != null)
		{
			this.colorBuffer3.Release();
		}
		if (this.colorBuffer4 != null)
		{
			this.colorBuffer4.Release();
		}
		this.colorBuffer1 = new ComputeBuffer(this.instanceCount, 16);
		this.colorBuffer2 = new ComputeBuffer(this.instanceCount, 16);
		this.colorBuffer3 = new ComputeBuffer(this.instanceCount, 16);
		this.colorBuffer4 = new ComputeBuffer(this.instanceCount, 16);
		Vector4[] colors1 = new Vector4[this.instanceCount];
		Vector4[] colors2 = new Vector4[this.instanceCount];
		Vector4[] colors3 = new Vector4[this.instanceCount];
		Vector4[] colors4 = new Vector4[this.instanceCount];
		for (int j = 0; j < this.instanceCount; j++)
		{
			// One random value fills all four channels, so each custom color is a grey with
			// matching alpha.
			colors1[j] = Vector4.one * UnityEngine.Random.value;
			colors2[j] = Vector4.one * UnityEngine.Random.value;
			colors3[j] = Vector4.one * UnityEngine.Random.value;
			colors4[j] = Vector4.one * UnityEngine.Random.value;
		}
		this.colorBuffer1.SetData(colors1);
		this.colorBuffer2.SetData(colors2);
		this.colorBuffer3.SetData(colors3);
		this.colorBuffer4.SetData(colors4);
		this.instanceMaterial.SetBuffer("customColor1Buffer", this.colorBuffer1);
		this.instanceMaterial.SetBuffer("customColor2Buffer", this.colorBuffer2);
		this.instanceMaterial.SetBuffer("customColor3Buffer", this.colorBuffer3);
		this.instanceMaterial.SetBuffer("customColor4Buffer", this.colorBuffer4);
		if (this.instanceMesh != null)
		{
			// The index count, start and base vertex come from the chosen submesh. With no mesh
			// all four are zero, which describes an empty draw.
			this.args[0] = this.instanceMesh.GetIndexCount(this.subMeshIndex);
			this.args[1] = (uint)this.instanceCount;
			this.args[2] = this.instanceMesh.GetIndexStart(this.subMeshIndex);
			this.args[3] = this.instanceMesh.GetBaseVertex(this.subMeshIndex);
		}
		else
		{
			this.args[0] = (this.args[1] = (this.args[2] = (this.args[3] = 0U)));
		}
		// After OnDisable has released and nulled this buffer, Start does not run again, so the
		// rebuild forced by the reset cache recreates it here.
		if (this.argsBuffer == null)
		{
			this.argsBuffer = new ComputeBuffer(1, this.args.Length * 4, ComputeBufferType.IndirectArguments);
		}
		this.argsBuffer.SetData(this.args);
		// Recording the values just used stops Update from rebuilding until one of them changes.
		this.cachedInstanceCount = this.instanceCount;
		this.cachedSubMeshIndex = this.subMeshIndex;
	}

	private void OnDisable()
	{
		if (this.positionBuffer != null)
		{
			this.positionBuffer.Release();
		}
		this.positionBuffer = null;
		if (this.argsBuffer != null)
		{
			this.argsBuffer.Release();
		}
		this.argsBuffer = null;
		// The minimum count is 1, so -1 never matches and forces UpdateBuffers on the first Update
		// after re-enabling.
		this.cachedInstanceCount = -1;
		if (this.colorBuffer1 != null)
		{
			this.colorBuffer1.Release();
		}
		this.colorBuffer1 = null;
		if (this.colorBuffer2 != null)
		{
			this.colorBuffer2.Release();
		}
		this.colorBuffer2 = null;
		if (this.colorBuffer3 != null)
		{
			this.colorBuffer3.Release();
		}
		this.colorBuffer3 = null;
		if (this.colorBuffer4 != null)
		{
			this.colorBuffer4.Release();
		}
		this.colorBuffer4 = null;
	}

	public Mesh instanceMesh;

	public Material instanceMaterial;

	public int subMeshIndex;

	public int instanceCount = 100000;

	private int cachedInstanceCount = -1;

	private int cachedSubMeshIndex = -1;

	private uint[] args = new uint[5];

	private ComputeBuffer positionBuffer;

	private ComputeBuffer argsBuffer;

	private ComputeBuffer colorBuffer1;

	private ComputeBuffer colorBuffer2;

	private ComputeBuffer colorBuffer3;

	private ComputeBuffer colorBuffer4;
}
