/*
 * Builds the extruded track mesh for a rail of six thin tubes in three mirrored pairs: outer,
 * inner, and a lower pair pushed along the normal. prepare creates the tube, collision and
 * build-volume extruders, replacing any from an earlier segment, so it has to run before sampleAt.
 * sampleAt places one cross-section of each tube at every sample, measured from the track pivot.
 * getMesh then merges the six tubes into the main mesh in putMeshOnGO's local space, while the
 * collision strip is returned separately.
 */
using UnityEngine;

public class AlpineCoasterMeshGenerator : MeshGenerator
{
	private TubeExtruder leftOuterTubeExtruder;

	private TubeExtruder rightOuterTubeExtruder;

	private TubeExtruder leftInnerTubeExtruder;

	private TubeExtruder rightInnerTubeExtruder;

	private TubeExtruder leftBottomTubeExtruder;

	private TubeExtruder rightBottomTubeExtruder;

	private PlaneExtruder collisionMeshExtruder;

	private const float outerTubesRadius = 0.01537f;

	private const int outerTubesVertCount = 6;

	private const float outerTubesHorizontalDistance = 0.09202f;

	private const float innerTubesRadius = 0.00645f;

	private const int innerTubesVertCount = 5;

	private const float innerTubesHorizontalDistance = 0.05272f;

	private const float bottomTubesRadius = 0.00494f;

	private const int bottomTubesVertCount = 5;

	private const float bottomTubesHorizontalDistance = 0.02568f;

	private const float bottomTubesVerticalDistance = 0.02848f;

	private const float buildVolumeWidth = 0.25f;

	private const float buildVolumeHeight = 0.6f;

	protected override void Initialize()
	{
		base.Initialize();
		// Equals outerTubesHorizontalDistance, and prepare also uses it as the width of the
		// collision strip.
		trackWidth = 0.09202f;
		crossBeamSpacing = 1f / 3f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		// closeEnds is not set on any of the six tubes, so only the build-volume box gets closed
		// ends.
		leftOuterTubeExtruder = new TubeExtruder(outerTubesRadius, outerTubesVertCount);
		leftOuterTubeExtruder.setUV(15, 14);
		rightOuterTubeExtruder = new TubeExtruder(outerTubesRadius, outerTubesVertCount);
		rightOuterTubeExtruder.setUV(15, 14);
		leftInnerTubeExtruder = new TubeExtruder(innerTubesRadius, innerTubesVertCount);
		// Inner tubes pass (14, 15) to setUV, where the other four tubes pass (15, 14).
		leftInnerTubeExtruder.setUV(14, 15);
		rightInnerTubeExtruder = new TubeExtruder(innerTubesRadius, innerTubesVertCount);
		rightInnerTubeExtruder.setUV(14, 15);
		leftBottomTubeExtruder = new TubeExtruder(bottomTubesRadius, bottomTubesVertCount);
		leftBottomTubeExtruder.setUV(15, 14);
		rightBottomTubeExtruder = new TubeExtruder(bottomTubesRadius, bottomTubesVertCount);
		rightBottomTubeExtruder.setUV(15, 14);
		collisionMeshExtruder = new PlaneExtruder(trackWidth);
		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		buildVolumeMeshExtruder.closeEnds = true;
		// Registers the same six tubes that getMesh combines; the collision extruder is kept apart
		// for getCollisionMesh.
		setModelExtruders(leftOuterTubeExtruder, rightOuterTubeExtruder, leftInnerTubeExtruder, rightInnerTubeExtruder, leftBottomTubeExtruder, rightBottomTubeExtruder);
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 position = getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		Vector3 binormal = Vector3.Cross(normal, tangent).normalized;
		// Pairs mirror around the pivot across the binormal: outer at ±0.09202, inner at ±0.05272,
		// and bottom at ±0.02568 sideways plus 0.02848 along the normal.
		leftOuterTubeExtruder.extrude(position + binormal * outerTubesHorizontalDistance, tangent, normal);
		rightOuterTubeExtruder.extrude(position - binormal * outerTubesHorizontalDistance, tangent, normal);
		leftInnerTubeExtruder.extrude(position + binormal * innerTubesHorizontalDistance, tangent, normal);
		rightInnerTubeExtruder.extrude(position - binormal * innerTubesHorizontalDistance, tangent, normal);
		leftBottomTubeExtruder.extrude(position + normal * bottomTubesVerticalDistance + binormal * bottomTubesHorizontalDistance, tangent, normal);
		rightBottomTubeExtruder.extrude(position + normal * bottomTubesVerticalDistance - binormal * bottomTubesHorizontalDistance, tangent, normal);
		collisionMeshExtruder.extrude(position, tangent, normal);
		// Lift extruders follow the pivot itself with no offset.
		foreach (Extruder liftExtruder in liftExtruders)
		{
			liftExtruder.extrude(position, tangent, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(leftOuterTubeExtruder, rightOuterTubeExtruder, leftInnerTubeExtruder, rightInnerTubeExtruder, leftBottomTubeExtruder, rightBottomTubeExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	/// <summary>
	/// Fixed offsets and tunnel size that depend on neither the segment nor t; railHalfHeight below
	/// equals outerTubesRadius.
	/// </summary>
	public override float getSupportOffsetY()
	{
		return 0.03342f;
	}

	public override float trackOffsetY()
	{
		return 0.08f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.04f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.32f;
	}

	public override float getTunnelHeight()
	{
		return 0.65f;
	}

	protected override float railHalfHeight()
	{
		return 0.01537f;
	}
}
