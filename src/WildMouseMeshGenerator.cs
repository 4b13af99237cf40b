/*
 * Builds the wild mouse track mesh from two tube rails, with a flat collision strip between them
 * and a box build volume. prepare creates the extruders per segment, sampleAt adds one
 * cross-section per sample along the track's normal and tangent, and getMesh merges the two rails
 * in putMeshOnGO's local space. ElevatorStraight segments get a build volume stretched over the
 * elevator height, whose sign follows sideDirection.
 */
using UnityEngine;
using Parkitect.UI;

public class WildMouseMeshGenerator : MeshGenerator
{
	const float sideTubesRadius = 0.022835f;
	const int sideTubesVertCount = 8;
	
	const float buildVolumeHeight = 0.7f;
	
	TubeExtruder leftTubeExtruder;
	TubeExtruder rightTubeExtruder;
	
	PlaneExtruder collisionMeshExtruder;
	
	protected override void Initialize()
	{
		base.Initialize();
		
		// Rail spacing; each rail sits half of this, 0.188, to either side of the pivot.
		trackWidth = 0.376f;
		
		crossBeamSpacing = 0.3f;
	}
	
	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		
		leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		leftTubeExtruder.setUV(15, 14);
		
		rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		rightTubeExtruder.setUV(15, 14);
		
		collisionMeshExtruder = new PlaneExtruder(trackWidth, false);
		if (trackSegment is ElevatorStraight)
		{
			// Example: elevatorHeight 2 with sideDirection 1 gives a box height of (0.7 + 2) * 1 =
			// 2.7; with sideDirection -1 the height becomes -2.7, and getBuildVolumeOffsetY then
			// returns 0.7.
			buildVolumeMeshExtruder = new BoxExtruder(trackWidth, (buildVolumeHeight + Mathf.Abs((trackSegment as ElevatorStraight).elevatorHeight)) * (trackSegment as ElevatorStraight).sideDirection);
		}
		else
		{
			buildVolumeMeshExtruder = new BoxExtruder(trackWidth, buildVolumeHeight);
		}
		buildVolumeMeshExtruder.closeEnds = true;
		
		// Only the rails are model extruders; the collision strip is read separately by
		// getCollisionMesh.
		setModelExtruders(new Extruder[]
		{
		              	leftTubeExtruder,
		              	rightTubeExtruder
		});
	}
	
	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t: t);
		
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 centerPoint = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		
		Vector3 centerSide = Vector3.Cross(normal, tangent).normalized;
		Vector3 leftTubePoint = centerPoint + centerSide * trackWidth / 2;
		Vector3 rightTubePoint = centerPoint - centerSide * trackWidth / 2;
		
		Vector3 centerCrossSectionCenter = centerPoint + normal * getCenterPointOffsetY();
		
		leftTubeExtruder.extrude(leftTubePoint, tangent, normal);
		rightTubeExtruder.extrude(rightTubePoint, tangent, normal);
		
		collisionMeshExtruder.extrude(centerPoint, tangent, normal);

		foreach(Extruder liftExtruder in liftExtruders)
		{
			// Lift extruders sit 0.006 below the centre cross-section along the normal.
			liftExtruder.extrude(centerCrossSectionCenter - normal * 0.006f, tangent, normal);
		}
	}
	
	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}
	
	public override Mesh getMesh(GameObject putMeshOnGO) {
		
		return MeshCombiner.start()
			.add(leftTubeExtruder, rightTubeExtruder)
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	/// <summary>
	/// Only elevator segments with negative sideDirection, whose build volume box has a negative
	/// height, get a 0.7 vertical offset.
	/// </summary>
	protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
	{
		if (trackSegment is ElevatorStraight && (trackSegment as ElevatorStraight).sideDirection < 0)
		{
			return buildVolumeHeight;
		}
		
		return 0;
	}
	public override float trackOffsetY() {
		return 0.2225f;
	}
	
	public override float trackElevatorCarOffsetY()
	{
		return 0.1425f;
	}
	
	public override float getSupportOffsetY()
	{
		return 0.05f;
	}

	public override float getElevatorSupportOffsetY()
	{
		return 0.023f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.15f;
	}
	
	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return buildVolumeHeight;
	}
	
	public override float getTunnelHeight()
	{
		return 0.95f;
	}

	/// <summary>
	/// The rail half height equals the tube radius.
	/// </summary>
	protected override float railHalfHeight()
	{
		return sideTubesRadius;
	}
}
