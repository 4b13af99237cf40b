/*
 * Builds a log-flume channel. Two open profiles are swept along the segment to form the trough, a
 * water plane fills it except on lifthills and stations, and a cut-terrain plane runs just below
 * the pivot. prepare creates the extruders and sampleAt adds one cross-section to each.
 * afterExtrusion turns the water and cut-terrain strips into child objects with their own
 * materials, while getMesh merges only the two trough profiles. Lifts use a conveyor-belt extruder
 * and friction wheels.
 */
using UnityEngine;

public class LogFlumeMeshGenerator : MeshGenerator
{
	/// <summary>
	/// Assigned in the inspector and used only on the Water child object.
	/// </summary>
	[SerializeField]
	private Material waterMaterial;

	[SerializeField]
	private Material cutTerrainMaterial;

	private const float buildVolumeHeight = 0.85f;

	private ShapeExtruder outerTubeExtruder;

	private ShapeExtruder innerTubeExtruder;

	private PlaneExtruder waterExtruder;

	private PlaneExtruder cutTerrainExtruder;

	protected override void Initialize()
	{
		base.Initialize();
		this.liftFrictionWheelSpacing = 0.08f;
		this.crossBeamSpacing = 1f;
		this.trackWidth = 0.4824f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

		this.outerTubeExtruder = new ShapeExtruder();
		// The eight outer points are mirrored about x = 0 and reach down to y = -0.21365, the same
		// depth returned by getCenterPointOffsetY and trackOffsetY. With connectLastVertexToFirst
		// false, the top between the two rim points stays open.
		this.outerTubeExtruder.setShape(new[]
		{
			new Vector3(0.24795f, 0.07111f, 0f),
			new Vector3(0.28076f, 0.06905f, 0f),
			new Vector3(0.24199f, -0.18817f, 0f),
			new Vector3(0.21003f, -0.21365f, 0f),
			new Vector3(-0.21003f, -0.21365f, 0f),
			new Vector3(-0.24199f, -0.18817f, 0f),
			new Vector3(-0.28076f, 0.06905f, 0f),
			new Vector3(-0.24795f, 0.07111f, 0f)
		}, true);
		this.outerTubeExtruder.connectLastVertexToFirst = false;
		this.outerTubeExtruder.setUV(15, 14);

		this.innerTubeExtruder = new ShapeExtruder();
		// The inner profile starts and ends at the outer profile's end points (±0.24795, 0.07111)
		// and runs in the opposite x order. Its floor at -0.15365 lies 0.06 above the outer floor.
		this.innerTubeExtruder.setShape(new[]
		{
			new Vector3(-0.24795f, 0.07111f, 0f),
			new Vector3(-0.21339f, -0.12817f, 0f),
			new Vector3(-0.18143f, -0.15365f, 0f),
			new Vector3(0.18143f, -0.15365f, 0f),
			new Vector3(0.21339f, -0.12817f, 0f),
			new Vector3(0.24795f, 0.07111f, 0f)
		}, true);
		this.innerTubeExtruder.connectLastVertexToFirst = false;
		this.innerTubeExtruder.setUV(14, 14);

		this.waterExtruder = new PlaneExtruder(this.trackWidth, false);
		// Both planes pass the segment length into setUVRange, so their UV mapping depends on how
		// long the segment is.
		this.waterExtruder.setUVRange(0f, 1f, trackSegment.getLength(0), 1f);

		this.cutTerrainExtruder = new PlaneExtruder(this.trackWidth, false);
		this.cutTerrainExtruder.setUVRange(0f, 1f, trackSegment.getLength(0), 1f);

		if (trackSegment is Turntable)
		{
			// Turntables widen the build volume to the larger of track width and segment length; a
			// length of 1.2 gives a 1.2-wide box instead of 0.4824.
			this.buildVolumeMeshExtruder = new BoxExtruder(Mathf.Max(trackWidth, trackSegment.getLength(0)), LogFlumeMeshGenerator.buildVolumeHeight);
		}
		else
		{
			this.buildVolumeMeshExtruder = new BoxExtruder(trackWidth, LogFlumeMeshGenerator.buildVolumeHeight);
		}
		this.buildVolumeMeshExtruder.closeEnds = true;

		this.setModelExtruders(new Extruder[]
		{
			this.outerTubeExtruder,
			this.innerTubeExtruder
		});
	}

	protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
	{
		// The belt is 60% of the track width: 0.4824 * 0.6 = 0.28944.
		return new ConveyorBeltExtruder(this.trackWidth * 0.6f);
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);

		Vector3 up = trackSegment.getNormal(t);
		Vector3 trackPivot = this.getTrackPivot(trackSegment.getPoint(t, 0), up);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);

		this.outerTubeExtruder.extrude(trackPivot, tangentPoint, up);
		this.innerTubeExtruder.extrude(trackPivot, tangentPoint, up);

		foreach (Extruder extruder in this.liftExtruders)
		{
			// Lift geometry is placed 0.04 below the pivot along the normal.
			extruder.extrude(trackPivot - up*0.04f, tangentPoint, up);
		}

		// On lifthills and stations the water extruder receives no samples, which afterExtrusion
		// detects by its empty vertex list.
		if (!trackSegment.isLifthill && !(trackSegment is Station))
		{
			this.waterExtruder.extrude(trackPivot, tangentPoint, up);
		}

		// getTunnelSampleOffsetY returns -0.05, so the cut-terrain strip runs 0.05 below the
		// pivot.
		this.cutTerrainExtruder.extrude(trackPivot + up * this.getTunnelSampleOffsetY(trackSegment),
			tangentPoint, up);
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);

		if (trackSegment is Station)
		{
			// Stations get lift friction wheels added after extrusion.
			this.addLiftFrictionWheels(trackSegment, putMeshOnGO);
		}

		// The Water child is created only if sampleAt added water vertices; a lifthill segment
		// gets none.
		if (this.waterExtruder.vertices.Count > 0)
		{
			Mesh mesh = this.waterExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
			trackSegment.addGeneratedMesh(mesh);

			GameObject waterGO = new GameObject("Water");
			waterGO.transform.parent = putMeshOnGO.transform;
			// A zero local position and identity rotation keep the child in the parent's frame,
			// which matches the worldToLocalMatrix the mesh was built with.
			waterGO.transform.localPosition = Vector3.zero;
			waterGO.transform.localRotation = Quaternion.identity;
			MeshRenderer meshRenderer = waterGO.AddComponent<MeshRenderer>();
			meshRenderer.sharedMaterial = this.waterMaterial;
			// A property block sets the flow speed for this renderer only, leaving the shared
			// waterMaterial unchanged; reading the block first keeps any values already on it.
			MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
			meshRenderer.GetPropertyBlock(materialPropertyBlock);
			// Flow speed scales with the ride's target velocity: 36 * 0.2777778 = 10.0, times
			// 0.33333334 gives about 3.33.
			materialPropertyBlock.SetFloat("_FlowSpeed",
				trackSegment.track.TrackedRide.targetVelocity * 0.2777778f * 0.33333334f);
			meshRenderer.SetPropertyBlock(materialPropertyBlock);
			waterGO.AddComponent<MeshFilter>().mesh = mesh;
		}
		// The cut-terrain child is built the same way as the water child, but without a property
		// block.
		if (this.cutTerrainExtruder.vertices.Count > 0)
		{
			Mesh mesh = this.cutTerrainExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
			trackSegment.addGeneratedMesh(mesh);

			GameObject cutTerrainGO = new GameObject("CutTerrain");
			cutTerrainGO.transform.parent = putMeshOnGO.transform;
			cutTerrainGO.transform.localPosition = Vector3.zero;
			cutTerrainGO.transform.localRotation = Quaternion.identity;
			cutTerrainGO.AddComponent<MeshRenderer>().sharedMaterial = this.cutTerrainMaterial;
			// The TerrainCutter layer places the cut-terrain surface on its own render layer apart
			// from the track.
			cutTerrainGO.layer = (int)Layers.TerrainCutter;
			cutTerrainGO.AddComponent<MeshFilter>().mesh = mesh;
		}
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start()
			.add(this.outerTubeExtruder, this.innerTubeExtruder)
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return null;
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return this.buildVolumeMeshExtruder;
	}

	protected override bool useFrictionWheels()
	{
		return true;
	}

	public override float getCenterPointOffsetY()
	{
		return 0.21365f;
	}

	public override float getCrossBeamOffsetY()
	{
		return 0f;
	}

	public override float trackOffsetY()
	{
		return 0.21365f;
	}

	protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
	{
		// The build volume is shifted 0.15 down, which tracks the channel hanging below the pivot.
		return -0.15f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.21f;
	}

	public override float getTunnelSampleOffsetY(TrackSegment4 trackSegment)
	{
		return -0.05f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.58f;
	}

	public override float getTunnelHeight()
	{
		return LogFlumeMeshGenerator.buildVolumeHeight;
	}

	protected override float railHalfHeight()
	{
		return 0f;
	}

	protected override Material[] getLiftMaterials()
	{
		// Lifts use the lift material alone.
		return new[]
		{
			this.liftMaterial
		};
	}
}
