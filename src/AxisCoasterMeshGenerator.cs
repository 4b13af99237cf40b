/*
 * Builds the extruded track mesh from a thick center tube and two thinner side tubes. getInverted
 * returns -1, which flips how the lift is placed. prepare creates the extruders, and sampleAt adds
 * one cross-section of each per sample. getMesh then merges the three tubes into putMeshOnGO's
 * local space.
 */
using UnityEngine;

public class AxisCoasterMeshGenerator : MeshGenerator
{
	public GameObject crossBeamVariationGO;

	private TubeExtruder centerTubeExtruder;

	private TubeExtruder leftTubeExtruder;

	private TubeExtruder rightTubeExtruder;

	private PlaneExtruder collisionMeshExtruder;

	private const float sideTubesRadius = 0.02666f;

	private const int sideTubesVertCount = 6;

	private const float centerTubeRadius = 0.066127f;

	private const int centerTubeVertCount = 8;

	private const float buildVolumeWidth = 0.8f;

	private const float buildVolumeHeight = -1f;

	private const float liftOffset = 0.12f;

	protected override void Initialize()
	{
		base.Initialize();
		// Side tubes sit at half this width, ±0.22617 across the binormal from the pivot.
		trackWidth = 0.45234f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		// Center tube uses radius 0.066127 with 8 sides, against 0.02666 with 6 sides for the side
		// tubes; all three close their ends.
		centerTubeExtruder = new TubeExtruder(centerTubeRadius, centerTubeVertCount);
		centerTubeExtruder.setUV(15, 14);
		centerTubeExtruder.closeEnds = true;
		leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		leftTubeExtruder.setUV(15, 14);
		leftTubeExtruder.closeEnds = true;
		rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		rightTubeExtruder.setUV(15, 14);
		rightTubeExtruder.closeEnds = true;
		collisionMeshExtruder = new PlaneExtruder(trackWidth);
		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		buildVolumeMeshExtruder.closeEnds = true;
		setModelExtruders(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder);
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 position = getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		Vector3 binormal = Vector3.Cross(normal, tangent).normalized;
		Vector3 leftPosition = position + binormal * trackWidth / 2f;
		Vector3 rightPosition = position - binormal * trackWidth / 2f;
		// getCenterPointOffsetY is -0.13674, so the center tube lies 0.13674 against the normal
		// from the pivot.
		Vector3 centerPosition = position + normal * getCenterPointOffsetY();
		centerTubeExtruder.extrude(centerPosition, tangent, normal);
		leftTubeExtruder.extrude(leftPosition, tangent, normal);
		rightTubeExtruder.extrude(rightPosition, tangent, normal);
		collisionMeshExtruder.extrude(position, tangent, normal);
		foreach (Extruder liftExtruder in liftExtruders)
		{
			// With getInverted at -1 the subtraction flips to addition: the lift sits at
			// centerPosition + normal*(0.12 + chainLiftHeight) with -normal as its up direction.
			// For example, a chain lift height of 0.1 puts it 0.22 along the normal from the
			// center tube.
			liftExtruder.extrude(centerPosition - normal * (liftOffset + chainLiftHeight) * getInverted(), tangent, normal * getInverted());
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	public override float getCenterPointOffsetY()
	{
		return -0.13674f;
	}

	public override float trackOffsetY()
	{
		return 1.05f;
	}

	public override float getSupportOffsetY()
	{
		return -0.075f;
	}

	protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
	{
		// Build volume and tunnel share the same 0.22 vertical offset.
		return 0.22f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.22f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.85f;
	}

	public override float getTunnelHeight()
	{
		return 1f;
	}

	protected override float railHalfHeight()
	{
		// Equals sideTubesRadius.
		return 0.02666f;
	}

	public override int getInverted()
	{
		return -1;
	}
}
