/*
 * Builds one track segment from two round side tubes, four thin power lines, a wider wheel-running
 * strip and a flat collision plane. It also supplies a capped box as the build volume. `prepare`
 * creates every extruder, and `sampleAt`, `getMesh` and `getCollisionMesh` all use them, so
 * `prepare` must run first for each segment. Each `sampleAt` call adds a cross-section for every
 * part at position `t`. `getMesh` merges the visible parts into the target object's local space.
 * The collision plane is turned into its own mesh.
 */
using UnityEngine;

public class PoweredCoasterMeshGenerator : MeshGenerator
{
	public Material wheelSurfaceMaterial;

	private TubeExtruder leftTubeExtruder;

	private TubeExtruder rightTubeExtruder;

	private BoxExtruder powerLine1Extruder;

	private BoxExtruder powerLine2Extruder;

	private BoxExtruder powerLine3Extruder;

	private BoxExtruder powerLine4Extruder;

	private BoxExtruder wheelSurfaceExtruder;

	private PlaneExtruder collisionMeshExtruder;

	private const float powerLineOffsetY = 0.011023f;

	private const float powerLine1OffsetSide = -0.08552f;

	private const float powerLine2OffsetSide = -0.062407f;

	private const float powerLine3OffsetSide = -0.039294f;

	private const float powerLine4OffsetSide = -0.016181f;

	private const float wheelSurfaceOffsetSide = 0.043052f;

	private const float sideTubesRadius = 0.022835f;

	private const int sideTubesVertCount = 8;

	private const float buildVolumeHeight = 0.8f;

	private const float buildVolumeWidth = 0.7f;

	protected override void Initialize()
	{
		base.Initialize();
		// These values replace the base defaults because they are set after `base.Initialize()`.
		// The side tubes are centred at ±0.376 / 2 = ±0.188 from the pivot.
		trackWidth = 0.376f;
		crossBeamSpacing = 1f / 3f;
		bendCrossBeamsToTrackShape = true;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		// The renderer gets two materials: `wheelSurfaceMaterial` at index 0 and `material` at
		// index 1.
		putMeshOnGO.GetComponent<Renderer>().sharedMaterials = new Material[2] { wheelSurfaceMaterial, material };
		leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		leftTubeExtruder.setUV(15, 14);
		rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		rightTubeExtruder.setUV(15, 14);
		// Each power line is a 0.01251 × 0.01251 square box.
		powerLine1Extruder = new BoxExtruder(0.01251f, 0.01251f);
		powerLine1Extruder.setUV(0, 4);
		powerLine2Extruder = new BoxExtruder(0.01251f, 0.01251f);
		powerLine2Extruder.setUV(0, 4);
		powerLine3Extruder = new BoxExtruder(0.01251f, 0.01251f);
		powerLine3Extruder.setUV(0, 4);
		powerLine4Extruder = new BoxExtruder(0.01251f, 0.01251f);
		powerLine4Extruder.setUV(0, 4);
		// The wheel strip is 0.05816 wide but only as thick as a power line.
		wheelSurfaceExtruder = new BoxExtruder(0.05816f, 0.01251f);
		wheelSurfaceExtruder.setUV(0, 8);
		// The plane uses `trackWidth`, so it spans the distance between the two tube centres.
		collisionMeshExtruder = new PlaneExtruder(trackWidth, false);
		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		buildVolumeMeshExtruder.closeEnds = true;
		setModelExtruders(leftTubeExtruder, rightTubeExtruder, powerLine1Extruder, powerLine2Extruder, powerLine3Extruder, powerLine4Extruder, wheelSurfaceExtruder);
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		// Normalizing keeps the side offsets below in world units.
		Vector3 binormal = Vector3.Cross(normal, tangentPoint).normalized;
		// The left tube is placed +trackWidth/2 along the binormal and the right tube
		// −trackWidth/2, both at the pivot's height.
		Vector3 leftPoint = trackPivot + binormal * trackWidth / 2f;
		Vector3 rightPoint = trackPivot - binormal * trackWidth / 2f;
		Vector3 centerPoint = trackPivot + normal * getCenterPointOffsetY();
		leftTubeExtruder.extrude(leftPoint, tangentPoint, normal);
		rightTubeExtruder.extrude(rightPoint, tangentPoint, normal);
		// The collision plane runs through the pivot itself, level with the tube centres.
		collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
		// The four lines sit on the negative-binormal side, 0.023113 apart, from −0.08552 to
		// −0.016181. Each is lowered 0.011023 along the normal.
		powerLine1Extruder.extrude(trackPivot + binormal * powerLine1OffsetSide - normal * powerLineOffsetY, tangentPoint, normal);
		powerLine2Extruder.extrude(trackPivot + binormal * powerLine2OffsetSide - normal * powerLineOffsetY, tangentPoint, normal);
		powerLine3Extruder.extrude(trackPivot + binormal * powerLine3OffsetSide - normal * powerLineOffsetY, tangentPoint, normal);
		powerLine4Extruder.extrude(trackPivot + binormal * powerLine4OffsetSide - normal * powerLineOffsetY, tangentPoint, normal);
		// The wheel strip is on the opposite side, at +0.043052, and lowered by the same 0.011023.
		wheelSurfaceExtruder.extrude(trackPivot + binormal * wheelSurfaceOffsetSide - normal * powerLineOffsetY, tangentPoint, normal);
		foreach (Extruder extruder in liftExtruders)
		{
			// Here the lift is placed at the center point itself, with no `chainLiftHeight` shift.
			extruder.extrude(centerPoint, tangentPoint, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		// Every visible part except the collision plane is merged, then moved into `putMeshOnGO`'s
		// space by the world-to-local matrix.
		return MeshCombiner.start().add(powerLine1Extruder).add(powerLine2Extruder)
			.add(powerLine3Extruder)
			.add(powerLine4Extruder)
			.add(wheelSurfaceExtruder)
			.add(leftTubeExtruder)
			.add(rightTubeExtruder)
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		// The collision mesh comes only from the plane extruded through the pivot.
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	public override float trackOffsetY()
	{
		return 0.16f;
	}

	public override float getSupportOffsetY()
	{
		return 0.05f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.08f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.7f;
	}

	public override float getTunnelHeight()
	{
		return 0.8f;
	}

	protected override float railHalfHeight()
	{
		// Returns the tube radius, 0.022835.
		return sideTubesRadius;
	}
}
