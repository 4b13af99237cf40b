/*
 * Generates a junior coaster track as two parallel tubes, together with a flat plane used only for
 * collision. Initialize sets the width and a spacing of one third for cross-beams and lift
 * friction wheels. prepare creates the extruders, and each sampleAt call adds one ring to each
 * tube and one strip to the plane. getMesh merges only the tubes, while getCollisionMesh converts
 * the plane alone. No lift extruder is created for this ride.
 */
using UnityEngine;

public class JuniorCoasterMeshGenerator : MeshGenerator
{
	private const float sideTubesRadius = 0.02296f;

	private const int sideTubesVertCount = 8;

	private const float buildVolumeHeight = 0.7f;

	private TubeExtruder leftTubeExtruder;

	private TubeExtruder rightTubeExtruder;

	private PlaneExtruder collisionMeshExtruder;

	protected override void Initialize()
	{
		base.Initialize();
		this.trackWidth = 0.32396f;
		this.crossBeamSpacing = 1f / 3f;
		this.liftFrictionWheelSpacing = 1f / 3f;
		this.bendCrossBeamsToTrackShape = true;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

		// Both tubes use the same radius, 0.02296, with 8 vertices per ring.
		this.leftTubeExtruder = new TubeExtruder(JuniorCoasterMeshGenerator.sideTubesRadius, JuniorCoasterMeshGenerator.sideTubesVertCount);
		this.leftTubeExtruder.setUV(15, 14);
		this.rightTubeExtruder = new TubeExtruder(JuniorCoasterMeshGenerator.sideTubesRadius, JuniorCoasterMeshGenerator.sideTubesVertCount);
		this.rightTubeExtruder.setUV(15, 14);
		this.collisionMeshExtruder = new PlaneExtruder(this.trackWidth, false);

		this.buildVolumeMeshExtruder = new BoxExtruder(trackWidth, JuniorCoasterMeshGenerator.buildVolumeHeight);
		this.buildVolumeMeshExtruder.closeEnds = true;

		this.setModelExtruders(new Extruder[]
		{
			this.leftTubeExtruder,
			this.rightTubeExtruder
		});
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);

		Vector3 up = trackSegment.getNormal(t);
		Vector3 trackPivot = this.getTrackPivot(trackSegment.getPoint(t, 0), up);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		// The tubes sit trackWidth/2 = 0.16198 on either side of the pivot along this axis, so
		// their centres are 0.32396 apart.
		Vector3 binormal = Vector3.Cross(up, tangentPoint).normalized;
		Vector3 leftTubePosition = trackPivot + binormal * this.trackWidth / 2f;
		Vector3 rightTubePosition = trackPivot - binormal * this.trackWidth / 2f;

		this.leftTubeExtruder.extrude(leftTubePosition, tangentPoint, up);
		this.rightTubeExtruder.extrude(rightTubePosition, tangentPoint, up);
		// The collision plane is sampled at the same pivot as the tubes, so it spans the gap
		// between their centres.
		this.collisionMeshExtruder.extrude(trackPivot, tangentPoint, up);
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start()
			.add(this.leftTubeExtruder, this.rightTubeExtruder)
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		// The collision mesh comes from the plane extruder alone, in the local space of the target
		// object.
		return this.collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return this.buildVolumeMeshExtruder;
	}

	public override float trackOffsetY()
	{
		return 0.15f;
	}

	public override float getSupportOffsetY()
	{
		return 0.05f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.03f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.6f;
	}

	public override float getTunnelHeight()
	{
		return 0.8f;
	}

	protected override float railHalfHeight()
	{
		return JuniorCoasterMeshGenerator.sideTubesRadius;
	}

	protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
	{
		return null;
	}

	public override float getFrictionWheelOffsetY()
	{
		return 0f;
	}
}
