/*
 * Builds the visible mesh for one track segment as an I-shaped beam plus a square power-rail tube
 * beside it. It also supplies a capped box as the build volume and no collision mesh. `prepare`
 * creates both extruders, which `sampleAt` and `getMesh` rely on, so it must run before them for
 * each segment. Each `sampleAt` call adds one cross-section to both shapes at position `t`.
 * `getMesh` then merges the beam and tube into the target object's local space.
 */
using UnityEngine;

public class MonorailMeshGenerator : MeshGenerator
{
	private ShapeExtruder beamExtruder;

	private TubeExtruder powerRailTubeExtruder;

	private const float powerRailTubeRadius = 0.02666f;

	private const int powerRailTubeVertCount = 4;

	private const float powerRailTubeOffsetNormal = 0.11156f;

	private const float powerRailTubeOffsetLeft = 0.10158f;

	private const float buildVolumeWidth = 0.95f;

	private const float buildVolumeHeight = 0.8f;

	protected override void Initialize()
	{
		base.Initialize();
		// Matches the beam profile's flange width: 2 × 0.12534 = 0.25068.
		trackWidth = 0.25068f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		beamExtruder = new ShapeExtruder();
		// This is an I-profile 0.25405 deep. The top and bottom flanges span ±0.12534, and the web
		// is narrowed to ±0.06924.
		beamExtruder.setShape(new Vector3[12]
		{
			new Vector3(-0.12534f, 0f, 0f),
			new Vector3(0.12534f, 0f, 0f),
			new Vector3(0.12534f, -0.01815f, 0f),
			new Vector3(0.06924f, -0.02006f, 0f),
			new Vector3(0.06924f, -0.23399f, 0f),
			new Vector3(0.12534f, -0.2359f, 0f),
			new Vector3(0.12534f, -0.25405f, 0f),
			new Vector3(-0.12534f, -0.25405f, 0f),
			new Vector3(-0.12534f, -0.2359f, 0f),
			new Vector3(-0.06924f, -0.23399f, 0f),
			new Vector3(-0.06924f, -0.02006f, 0f),
			new Vector3(-0.12534f, -0.01815f, 0f)
		});
		beamExtruder.setUV(15, 14);
		// The four-sided tube gives a square cross-section.
		powerRailTubeExtruder = new TubeExtruder(powerRailTubeRadius, powerRailTubeVertCount);
		powerRailTubeExtruder.setUV(14, 14);
		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		buildVolumeMeshExtruder.closeEnds = true;
		setModelExtruders(beamExtruder, powerRailTubeExtruder);
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		// Normalizing keeps the sideways offsets below in world units, whatever the lengths of the
		// normal and tangent.
		Vector3 binormal = Vector3.Cross(normal, tangentPoint).normalized;
		Vector3 powerRailPoint = trackPivot + binormal * powerRailTubeOffsetLeft;
		Vector3 centerPoint = trackPivot + normal * getCenterPointOffsetY();
		beamExtruder.extrude(centerPoint, tangentPoint, normal);
		powerRailTubeExtruder.extrude(powerRailPoint + normal * powerRailTubeOffsetNormal, tangentPoint, normal);
		foreach (Extruder extruder in liftExtruders)
		{
			// The lift sits half of `chainLiftHeight` below the beam center.
			Vector3 liftPoint = centerPoint - normal * (chainLiftHeight / 2f);
			extruder.extrude(liftPoint, tangentPoint, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		// Both shapes go into one mesh, and the world-to-local matrix moves them into
		// `putMeshOnGO`'s space.
		return MeshCombiner.start().add(beamExtruder).add(powerRailTubeExtruder)
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		// Null means this track has no collision mesh.
		return null;
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	public override float getCrossBeamOffsetY()
	{
		// This is about half the beam depth: 0.25405 / 2 ≈ 0.12703.
		return 0.12703f;
	}

	public override float getSupportOffsetY()
	{
		// Equal to the beam profile's full depth, which is the bottom flange at y = -0.25405.
		return 0.25405f;
	}

	public override float trackOffsetY()
	{
		return 0.26f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.2f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.95f;
	}

	public override float getTunnelHeight()
	{
		return 1.05f;
	}

	protected override float railHalfHeight()
	{
		return 0f;
	}
}
