/*
 * Builds a go-kart road as a flat plane with box bumpers along both edges, and leaves the bumpers
 * off station segments. prepare creates the extruders, seeds previousTangent with the tangent at t
 * = 0, and must run before sampleAt. sampleAt then sweeps the road at the pivot for each t, the
 * bumpers at the edges, and the lift extruders at the base centre-point offset. getMesh merges the
 * road and both bumpers. No collision mesh is produced.
 */
using UnityEngine;

public class GoKartsMeshGenerator : MeshGenerator
{
	private PlaneExtruder roadExtruder;

	private PlaneExtruder edgeExtruder;

	private BoxExtruder rightBumperExtruder;

	private BoxExtruder leftBumperExtruder;

	private const float sideTubesRadius = 0.01272f;

	private const float buildVolumeHeight = 0.55f;

	private const float bumperWidth = 0.05f;

	private const float bumperHeight = 0.1f;

	private Vector3 previousTangent;

	protected override void Initialize()
	{
		base.Initialize();
		trackWidth = 0.95f;
		crossBeamSpacing = 1f / 6f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		// The road plane is 1 wide, a little wider than trackWidth (0.95). setUVRange maps it onto
		// a sub-range of the texture, from 0.01 to 0.865 on one axis.
		roadExtruder = new PlaneExtruder(1f);
		roadExtruder.setUVRange(0.01f, 0.865f, 1f, 1f);
		rightBumperExtruder = new BoxExtruder(0.05f, 0.1f);
		rightBumperExtruder.setUVRange(0.9f, 0.95f, 1f, 1f);
		leftBumperExtruder = new BoxExtruder(0.05f, 0.1f);
		leftBumperExtruder.setUVRange(0.9f, 0.95f, 1f, 1f);
		buildVolumeMeshExtruder = new BoxExtruder(trackWidth, 0.55f);
		buildVolumeMeshExtruder.closeEnds = true;
		// Seeds the stored tangent so that it holds a value before the first sampleAt.
		previousTangent = trackSegment.getTangentPoint(0f);
		setModelExtruders(new Extruder[3] { roadExtruder, rightBumperExtruder, leftBumperExtruder });
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 centerPos = getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		Vector3 sideDir = Vector3.Cross(normal, tangentPoint).normalized;
		Vector3 position = centerPos + normal * getCenterPointOffsetY();
		roadExtruder.extrude(centerPos, tangentPoint, normal);
		// Station segments send no samples to the bumper extruders, so those segments get no
		// bumper geometry.
		if (!(trackSegment is Station))
		{
			// 0.475 is half of trackWidth 0.95, so each bumper is centred on a track edge while
			// the road plane reaches 0.5 to each side.
			rightBumperExtruder.extrude(centerPos - sideDir * 0.475f, tangentPoint, normal);
			leftBumperExtruder.extrude(centerPos + sideDir * 0.475f, tangentPoint, normal);
		}
		foreach (Extruder liftExtruder in liftExtruders)
		{
			liftExtruder.extrude(position, tangentPoint, normal);
		}
		// Keeps this sample's tangent for the next call.
		previousTangent = tangentPoint;
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(roadExtruder).add(rightBumperExtruder)
			.add(leftBumperExtruder)
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		// Returns null: this ride has no collision mesh.
		return null;
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	public override float getSupportOffsetY()
	{
		return 0.05f;
	}

	public override float trackOffsetY()
	{
		return 0.035f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.025f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.98f;
	}

	public override float getTunnelHeight()
	{
		return 0.6f;
	}

	protected override float railHalfHeight()
	{
		return 0f;
	}
}
