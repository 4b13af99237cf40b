/*
 * Builds a track whose octagonal spine sits 0.13674 against the normal, with two round side rails
 * at half the track width on either side, and a flat collision plane. prepare creates capped
 * extruders and must run before sampleAt. sampleAt places them for each t. getInverted returns -1,
 * and sampleAt uses that value to move the lift extruders toward the pivot and to flip their
 * normal. Every fourth crossbeam is swapped for a variation object.
 */
using UnityEngine;

public class InvertedCoasterMeshGenerator : MeshGenerator
{
	public GameObject crossBeamVariationGO;

	private ShapeExtruder centerTubeExtruder;

	private TubeExtruder leftTubeExtruder;

	private TubeExtruder rightTubeExtruder;

	private PlaneExtruder collisionMeshExtruder;

	private const float sideTubesRadius = 0.02665f;

	private const int sideTubesVertCount = 6;

	private const float buildVolumeWidth = 0.95f;

	private const float buildVolumeHeight = -1.2f;

	private const float liftOffset = 0.12f;

	protected override void Initialize()
	{
		base.Initialize();
		trackWidth = 0.45234f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		centerTubeExtruder = new ShapeExtruder();
		// The octagon is not centred on the origin. It runs from -0.09067 to 0.09702 in x and from
		// -0.09845 to 0.08924 in y, and each corner is chamfered by 0.00638.
		centerTubeExtruder.setShape(new Vector3[8]
		{
			new Vector3(-0.09067f, 0.08286f, 0f),
			new Vector3(-0.08429f, 0.08924f, 0f),
			new Vector3(0.09064f, 0.08924f, 0f),
			new Vector3(0.09702f, 0.08286f, 0f),
			new Vector3(0.09702f, -0.09207f, 0f),
			new Vector3(0.09064f, -0.09845f, 0f),
			new Vector3(-0.08429f, -0.09845f, 0f),
			new Vector3(-0.09067f, -0.09207f, 0f)
		});
		centerTubeExtruder.setUV(15, 14);
		centerTubeExtruder.closeEnds = true;
		leftTubeExtruder = new TubeExtruder(0.02665f, 6);
		leftTubeExtruder.setUV(15, 14);
		leftTubeExtruder.closeEnds = true;
		rightTubeExtruder = new TubeExtruder(0.02665f, 6);
		rightTubeExtruder.setUV(15, 14);
		rightTubeExtruder.closeEnds = true;
		// The collision plane is as wide as trackWidth, the spacing between the rail centres.
		collisionMeshExtruder = new PlaneExtruder(trackWidth);
		buildVolumeMeshExtruder = new BoxExtruder(0.95f, -1.2f);
		buildVolumeMeshExtruder.closeEnds = true;
		setModelExtruders(new Extruder[3] { centerTubeExtruder, leftTubeExtruder, rightTubeExtruder });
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
		// getCenterPointOffsetY is -0.13674, so the spine sits 0.13674 against the normal.
		Vector3 centerTubePos = centerPos + normal * getCenterPointOffsetY();
		centerTubeExtruder.extrude(centerTubePos, tangentPoint, normal);
		leftTubeExtruder.extrude(leftPos, tangentPoint, normal);
		rightTubeExtruder.extrude(rightPos, tangentPoint, normal);
		collisionMeshExtruder.extrude(centerPos, tangentPoint, normal);
		foreach (Extruder liftExtruder in liftExtruders)
		{
			// Because getInverted() is -1, the position works out to centerTubePos + normal ×
			// (0.12 + chainLiftHeight), and the lift receives the flipped normal. For example,
			// with chainLiftHeight 0.1 the lift sits at -0.13674 + 0.22 = 0.08326 along the normal
			// from the pivot.
			liftExtruder.extrude(centerTubePos - normal * (0.12f + chainLiftHeight) * getInverted(), tangentPoint, normal * getInverted());
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
	{
		// Beams 0, 4, 8 and so on get the variation object; all other beams use the base choice.
		if (beamNumber % 4 == 0)
		{
			return crossBeamVariationGO;
		}
		return base.getCrossbeamVariation(trackSegment, beamNumber);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder)
			.end(putMeshOnGO.transform.worldToLocalMatrix);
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
		// This offset is larger than any other track offset among these ride classes, 1.15.
		return 1.15f;
	}

	public override float getSupportOffsetY()
	{
		return -0.1f;
	}

	protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
	{
		return 0.22f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.22f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.98f;
	}

	public override float getTunnelHeight()
	{
		return 1.2f;
	}

	protected override float railHalfHeight()
	{
		return 0.02665f;
	}

	public override int getInverted()
	{
		// Returns -1. sampleAt uses this to reverse the lift extruders' offset direction and their
		// normal.
		return -1;
	}
}
