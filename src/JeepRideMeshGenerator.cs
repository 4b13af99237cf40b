/*
 * Builds the jeep-ride track mesh from four extruders: a flat road plane, two box bumpers at its
 * edges and a box beam under its middle. prepare must run first, because it creates the extruders
 * that sampleAt then feeds with one cross-section per sample t. getMesh merges all four into a
 * single submesh in the local space of the target object. The build-volume box is kept apart from
 * the model extruders and is not part of the rendered mesh, and no collision mesh is produced.
 */
using UnityEngine;

public class JeepRideMeshGenerator : MeshGenerator
{
	private const float sideTubesRadius = 0.01272f;

	private const float buildVolumeHeight = 0.81f;

	private PlaneExtruder roadExtruder;

	private BoxExtruder rightBumperExtruder;

	private BoxExtruder leftBumperExtruder;

	private BoxExtruder centerBeamExtruder;

	private const float bumperWidth = 0.0241f;

	private const float bumperHeight = 0.03827f;

	private const float bumperOffsetY = 0.00798f;

	private const float centerBeamWidth = 0.03658f;

	private const float centerBeamHeight = 0.03172f;

	private Vector3 previousTangent;

	protected override void Initialize()
	{
		base.Initialize();
		this.trackWidth = 0.75f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

		this.roadExtruder = new PlaneExtruder(this.trackWidth, true);
		this.roadExtruder.setUVRange(0.01f, 0.865f, 1f, 1f);

		this.rightBumperExtruder = new BoxExtruder(JeepRideMeshGenerator.bumperWidth, JeepRideMeshGenerator.bumperHeight);
		this.rightBumperExtruder.setUV(14, 15);

		this.leftBumperExtruder = new BoxExtruder(JeepRideMeshGenerator.bumperWidth, JeepRideMeshGenerator.bumperHeight);
		this.leftBumperExtruder.setUV(14, 15);

		this.centerBeamExtruder = new BoxExtruder(JeepRideMeshGenerator.centerBeamWidth, JeepRideMeshGenerator.centerBeamHeight);
		this.centerBeamExtruder.setUV(15, 14);

		// The build volume is a closed box as wide as the road and buildVolumeHeight tall;
		// getTunnelHeight reuses the same height so tunnels match it.
		this.buildVolumeMeshExtruder = new BoxExtruder(trackWidth, JeepRideMeshGenerator.buildVolumeHeight);
		this.buildVolumeMeshExtruder.closeEnds = true;
		this.previousTangent = trackSegment.getTangentPoint(0f);

		this.setModelExtruders(new Extruder[]
		{
			this.roadExtruder,
			this.rightBumperExtruder,
			this.leftBumperExtruder,
			this.centerBeamExtruder
		});
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);

		Vector3 up = trackSegment.getNormal(t);
		Vector3 trackPivot = this.getTrackPivot(trackSegment.getPoint(t, 0), up);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		// side is perpendicular to both the normal and the tangent, so offsets along it stay in
		// the banked road plane; the right bumper lies on its negative side and the left on its
		// positive side.
		Vector3 side = Vector3.Cross(up, tangentPoint).normalized;
		Vector3 centerPoint = trackPivot + (up * this.getCenterPointOffsetY());

		this.roadExtruder.extrude(trackPivot, tangentPoint, up);

		// Each bumper centre sits trackWidth/2 + 0.01205 from the pivot, which with trackWidth
		// 0.75 is 0.38705 to either side, and bumperOffsetY (0.00798) below the road plane.
		this.rightBumperExtruder.extrude(
			trackPivot - side * (this.trackWidth / 2f + 0.01205f) - up * JeepRideMeshGenerator.bumperOffsetY,
			tangentPoint, up);

		this.leftBumperExtruder.extrude(
			trackPivot + side * (this.trackWidth / 2f + 0.01205f) - up * JeepRideMeshGenerator.bumperOffsetY,
			tangentPoint, up);

		// The beam is lowered by half its own height, 0.03172 / 2 = 0.01586, along the normal.
		this.centerBeamExtruder.extrude(
			trackPivot - up * JeepRideMeshGenerator.centerBeamHeight / 2f,
			tangentPoint, up);

		// Lift extruders from the base class are extruded at centerPoint, the pivot raised by
		// getCenterPointOffsetY, and getMesh below does not add them.
		foreach (Extruder extruder in this.liftExtruders)
		{
			extruder.extrude(centerPoint, tangentPoint, up);
		}

		this.previousTangent = tangentPoint;
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start()
			.add(this.roadExtruder, this.rightBumperExtruder, this.leftBumperExtruder, this.centerBeamExtruder)
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	/// <summary>
	/// This ride builds no collision geometry, so callers receive null here.
	/// </summary>
	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return null;
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return this.buildVolumeMeshExtruder;
	}

	public override float getSupportOffsetY()
	{
		return 0.03f;
	}

	public override float trackOffsetY()
	{
		return 0.02f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.0175f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.75f;
	}

	public override float getTunnelHeight()
	{
		return JeepRideMeshGenerator.buildVolumeHeight;
	}

	protected override float railHalfHeight()
	{
		return 0f;
	}
}
