/*
 * Builds the mesh for a track whose centre tube sits below the pivot: a centre tube, two side
 * tubes, a flat wheel box and two strips drawn with a second material, plus a flat collision strip
 * and a closed build-volume box. prepare creates and registers the extruders for one segment.
 * sampleAt is then called per t and pushes one cross-section into each extruder, using a frame
 * built from the segment's normal and tangent. getMesh and getCollisionMesh turn the accumulated
 * sections into meshes, so prepare must run before the other two for the same segment.
 */
using UnityEngine;

public class InvertedDarkRideMeshGenerator : MeshGenerator
{
	public Material powerLineMaterial;

	//constants
	private const float sideTubesRadius = 0.03421f;
	private const int sideTubesVertCount = 6;
	private const float centerTubeRadius = 0.03421f;
	private const int centerTubeVertCount = 6;
	private const float wheelRibbonWidth = 0.18492f;
	private const float wheelRibbonHeight = 0.02559f;
	private const float wheelRibbonOffsetY = 0.00842f;
	private const float powerLineWidth = 0.03315f;
	private const float powerLineOffsetY = -0.2696f;
	private const float powerLineOffsetSide = 0.11368f;
	private const float buildVolumeWidth = 0.95f;
	private const float buildVolumeHeight = -1.5f;
	private const float liftOffset = 0.02121f;

	//extruders
	TubeExtruder centerTubeExtruder;
	TubeExtruder leftTubeExtruder;
	TubeExtruder rightTubeExtruder;
	BoxExtruder wheelRibbonExtruder;
	PlaneExtruder leftPowerLineExtruder, rightPowerLineExtruder;
	PlaneExtruder collisionMeshExtruder;

	protected override void Initialize()
	{
		base.Initialize();
		trackWidth = 0.47472f;
		crossBeamSpacing = 0.33333334f;
		bendCrossBeamsToTrackShape = true;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		// The two materials are set in the same order as the two add groups in getMesh: tubes and
		// wheel box first, then the two strips.
		putMeshOnGO.GetComponent<Renderer>().sharedMaterials = new Material[] { material, powerLineMaterial };

		centerTubeExtruder = new TubeExtruder(centerTubeRadius, centerTubeVertCount);
		centerTubeExtruder.setUV(15, 14);

		leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		leftTubeExtruder.setUV(15, 14);

		rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		rightTubeExtruder.setUV(15, 14);

		wheelRibbonExtruder = new BoxExtruder(wheelRibbonWidth, wheelRibbonHeight);
		wheelRibbonExtruder.setUV(14, 14);

		leftPowerLineExtruder = new PlaneExtruder(powerLineWidth, false);
		leftPowerLineExtruder.setUVRange(0f, 1f, 1f, 1f);

		rightPowerLineExtruder = new PlaneExtruder(powerLineWidth, false);
		rightPowerLineExtruder.setUVRange(0f, 1f, 1f, 1f);

		collisionMeshExtruder = new PlaneExtruder(trackWidth, false);

		// The build-volume box is stored in the inherited field and handed out by
		// getBuildVolumeMeshExtruder; its height is passed as the negative constant unchanged.
		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
        ((BoxExtruder)buildVolumeMeshExtruder).closeEnds = true;

		// The collision and build-volume extruders are kept out of this list; the collision strip
		// is read only by getCollisionMesh.
		setModelExtruders(new Extruder[]
		{
			centerTubeExtruder,
			leftTubeExtruder,
			rightTubeExtruder,
			wheelRibbonExtruder,
			leftPowerLineExtruder,
			rightPowerLineExtruder,
		});
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 point = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		// left is perpendicular to both normal and tangent, so the side tubes sit 0.23736
		// (trackWidth / 2) either side of the pivot.
		Vector3 left = Vector3.Cross(normal, tangent).normalized;

		Vector3 corner = point + left * trackWidth / 2f;
		Vector3 otherCorner = point - left * trackWidth / 2f;

		// getCenterPointOffsetY is -0.33222, so the centre tube lies 0.33222 along -normal from
		// the pivot.
		Vector3 center = point + normal * getCenterPointOffsetY();
		centerTubeExtruder.extrude(center, tangent, normal);
		leftTubeExtruder.extrude(corner, tangent, normal);
		rightTubeExtruder.extrude(otherCorner, tangent, normal);
		collisionMeshExtruder.extrude(point, tangent, normal);

		wheelRibbonExtruder.extrude(point + normal * wheelRibbonOffsetY, tangent, normal);

		// Each strip sits 0.2696 along -normal and 0.11368 to its side of the pivot, mirrored by
		// the sign on left.
		leftPowerLineExtruder.extrude(point + normal * powerLineOffsetY + left * powerLineOffsetSide, tangent, normal);
		rightPowerLineExtruder.extrude(point + normal * powerLineOffsetY - left * powerLineOffsetSide, tangent, normal);

		foreach (Extruder liftExtruder in liftExtruders)
		{
			// getInverted returns -1, so this works out to center + normal * (0.02121 +
			// chainLiftHeight / 2), and the lift's normal is flipped to -normal.
			liftExtruder.extrude(center - normal*(liftOffset+chainLiftHeight/2f) * getInverted(), tangent, normal*getInverted());
		}
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start()
			.add(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder, wheelRibbonExtruder)
			.add(leftPowerLineExtruder, rightPowerLineExtruder)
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
		return -0.33222f;
	}

	public override float getCrossBeamOffsetY()
	{
		return 0;
	}

	public override float trackOffsetY()
	{
		return 1.3f;
	}

	protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
	{
		return 0.4f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.4f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 1f;
	}

	public override float getTunnelHeight()
	{
		return 1.5f;
	}

	protected override float railHalfHeight()
	{
		return sideTubesRadius;
	}

	/// <summary>
	/// Used in sampleAt to flip both the lift offset and the lift normal.
	/// </summary>
	public override int getInverted()
	{
		return -1;
	}

}
