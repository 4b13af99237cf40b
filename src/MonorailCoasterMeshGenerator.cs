/*
 * Builds the visible mesh for one track segment as a single extruded beam, with a closed box as
 * the build volume and no collision mesh. `prepare` creates `beamExtruder`, and `sampleAt` and
 * `getMesh` both use it, so `prepare` has to run first for each segment. Each `sampleAt` call adds
 * a cross-section at position `t`. `getMesh` then merges the beam into the target object's local
 * space.
 */
using UnityEngine;

public class MonorailCoasterMeshGenerator : MeshGenerator
{
	private ShapeExtruder beamExtruder;

	private const float buildVolumeWidth = 0.4f;

	private const float buildVolumeHeight = 0.65f;

	protected override void Initialize()
	{
		base.Initialize();
		// Set after `base.Initialize()` so that it replaces the base value. It matches the beam
		// profile's full width: 2 × 0.061756 ≈ 0.12352.
		trackWidth = 0.12352f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		// A fresh extruder per `prepare` call keeps cross-sections from an earlier segment out of
		// this one.
		beamExtruder = new ShapeExtruder();
		// The profile is mirrored about x = 0. Its top edge sits at y = 0 and it reaches down to y
		// = -0.109347, so the beam hangs below the point it is extruded at.
		beamExtruder.setShape(new Vector3[16]
		{
			new Vector3(0.060754f, 0f, 0f),
			new Vector3(0.061756f, -0.001221f, 0f),
			new Vector3(0.061756f, -0.023208f, 0f),
			new Vector3(0.060754f, -0.024429f, 0f),
			new Vector3(0.041685f, -0.024429f, 0f),
			new Vector3(0.041685f, -0.106051f, 0f),
			new Vector3(0.061756f, -0.106051f, 0f),
			new Vector3(0.061756f, -0.109347f, 0f),
			new Vector3(-0.061756f, -0.109347f, 0f),
			new Vector3(-0.061756f, -0.106051f, 0f),
			new Vector3(-0.041685f, -0.106051f, 0f),
			new Vector3(-0.041685f, -0.024429f, 0f),
			new Vector3(-0.060754f, -0.024429f, 0f),
			new Vector3(-0.061756f, -0.023208f, 0f),
			new Vector3(-0.061756f, -0.001221f, 0f),
			new Vector3(-0.060754f, 0f, 0f)
		});
		beamExtruder.setUV(15, 14);
		// The box is 0.4 wide and 0.65 tall, and its ends are capped.
		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		buildVolumeMeshExtruder.closeEnds = true;
		setModelExtruders(beamExtruder);
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		_ = Vector3.Cross(normal, tangentPoint).normalized;
		// The beam is placed at the pivot, shifted along the normal by the base class's center
		// offset.
		Vector3 centerPoint = trackPivot + normal * getCenterPointOffsetY();
		beamExtruder.extrude(centerPoint, tangentPoint, normal);
		foreach (Extruder extruder in liftExtruders)
		{
			// The lift sits half of `chainLiftHeight` below the beam center. For example, a height
			// of 0.1 puts it 0.05 lower along the normal.
			Vector3 point = centerPoint - normal * (chainLiftHeight / 2f);
			extruder.extrude(point, tangentPoint, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		// Only the beam goes into the visible mesh. The world-to-local matrix puts the merged
		// vertices into `putMeshOnGO`'s own space.
		return MeshCombiner.start().add(beamExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		// Callers get null here, since this track builds no collision mesh.
		return null;
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	public override float trackOffsetY()
	{
		return 0.11f;
	}

	public override float getSupportOffsetY()
	{
		return 0.14f;
	}

	protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
	{
		return -0.075f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.1f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.38f;
	}

	public override float getTunnelHeight()
	{
		return 0.63f;
	}

	protected override float railHalfHeight()
	{
		return 0f;
	}
}
