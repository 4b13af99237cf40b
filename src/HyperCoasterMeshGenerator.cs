/*
 * Builds a track with a large octagonal spine offset along the normal and two round side rails at
 * half the track width on either side, plus a flat collision plane. prepare creates capped
 * extruders on every call, so it must run before sampleAt. sampleAt places them for one t using
 * the pivot, normal, tangent and side direction. Lift extruders hang just below the spine. Every
 * fourth crossbeam is swapped for a variation object, and getMesh merges the spine and both rails.
 */
using UnityEngine;

public class HyperCoasterMeshGenerator : MeshGenerator
{
	public GameObject crossBeamVariationGO;

	private ShapeExtruder centerTubeExtruder;

	private TubeExtruder leftTubeExtruder;

	private TubeExtruder rightTubeExtruder;

	private PlaneExtruder collisionMeshExtruder;

	private const float sideTubesRadius = 0.02665f;

	private const int sideTubesVertCount = 6;

	private const float centerTubeRadius = 0.09385f;

	private const float buildVolumeWidth = 0.9f;

	private const float buildVolumeHeight = 0.9f;

	protected override void Initialize()
	{
		base.Initialize();
		// Sets the rail spacing only; crossBeamSpacing keeps whatever value the base Initialize
		// gives it.
		trackWidth = 0.45234f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		centerTubeExtruder = new ShapeExtruder();
		// The octagon is a square of half-side 0.09385 (centerTubeRadius) with each corner cut
		// back to 0.08746.
		centerTubeExtruder.setShape(new Vector3[8]
		{
			new Vector3(-0.09385f, 0.08746f, 0f),
			new Vector3(-0.08746f, 0.09385f, 0f),
			new Vector3(0.08746f, 0.09385f, 0f),
			new Vector3(0.09385f, 0.08746f, 0f),
			new Vector3(0.09385f, -0.08746f, 0f),
			new Vector3(0.08746f, -0.09385f, 0f),
			new Vector3(-0.08746f, -0.09385f, 0f),
			new Vector3(-0.09385f, -0.08746f, 0f)
		});
		centerTubeExtruder.setUV(15, 14);
		centerTubeExtruder.closeEnds = true;
		leftTubeExtruder = new TubeExtruder(0.02665f, 6);
		leftTubeExtruder.setUV(15, 14);
		leftTubeExtruder.closeEnds = true;
		rightTubeExtruder = new TubeExtruder(0.02665f, 6);
		rightTubeExtruder.setUV(15, 14);
		rightTubeExtruder.closeEnds = true;
		collisionMeshExtruder = new PlaneExtruder(trackWidth);
		setModelExtruders(new Extruder[3] { centerTubeExtruder, leftTubeExtruder, rightTubeExtruder });
		// The build volume is a fixed 0.9 × 0.9 box that does not depend on trackWidth.
		buildVolumeMeshExtruder = new BoxExtruder(0.9f, 0.9f);
		buildVolumeMeshExtruder.closeEnds = true;
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 centerPos = getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		Vector3 sideDir = Vector3.Cross(normal, tangentPoint).normalized;
		// trackWidth / 2 = 0.22617, which puts each rail that far from the pivot along ±sideDir.
		Vector3 leftPos = centerPos + sideDir * trackWidth / 2f;
		Vector3 rightPos = centerPos - sideDir * trackWidth / 2f;
		// The spine sits 0.1367 along the normal from the pivot, the value from
		// getCenterPointOffsetY.
		Vector3 centerTubePos = centerPos + normal * getCenterPointOffsetY();
		centerTubeExtruder.extrude(centerTubePos, tangentPoint, normal);
		leftTubeExtruder.extrude(leftPos, tangentPoint, normal);
		rightTubeExtruder.extrude(rightPos, tangentPoint, normal);
		collisionMeshExtruder.extrude(centerPos, tangentPoint, normal);
		foreach (Extruder liftExtruder in liftExtruders)
		{
			// The lift is moved back from the spine centre by the spine's half-height, 0.09385,
			// plus half of chainLiftHeight. For example, if chainLiftHeight were 0.1, it would sit
			// at 0.1367 - 0.14385 = -0.00715 along the normal from the pivot.
			liftExtruder.extrude(centerTubePos - normal * (0.09385f + chainLiftHeight / 2f), tangentPoint, normal);
		}
	}

	protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
	{
		// Beams 0, 4, 8 and so on get the variation object; every other beam falls back to the
		// base choice.
		if (beamNumber % 4 == 0)
		{
			return crossBeamVariationGO;
		}
		return base.getCrossbeamVariation(trackSegment, beamNumber);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder)
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override float getSupportOffsetY()
	{
		return 0.08f;
	}

	public override float getCenterPointOffsetY()
	{
		return 0.1367f;
	}

	public override float trackOffsetY()
	{
		return 0.23f;
	}

	protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
	{
		return -0.13f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.19f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.925f;
	}

	public override float getTunnelHeight()
	{
		return 1.04f;
	}

	protected override float railHalfHeight()
	{
		// Matches the side rail radius, 0.02665.
		return 0.02665f;
	}
}
