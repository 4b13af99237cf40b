/*
 * Builds a monorail track's mesh by sweeping a chamfered top beam, a lower box beam and two thin
 * guide tubes along a track segment. prepare creates fresh extruders on every call, so it must run
 * before sampleAt. sampleAt is then called for each parameter t and places every cross-section
 * relative to the track pivot, normal, tangent and side direction. getMesh merges only the four
 * model extruders into the local space of the target object; the collision box and the build
 * volume are served through their own getters. Crossbeam placement runs the base pass first, then
 * adds a second row of guide-tube brackets.
 */
using UnityEngine;

public class GentleMonorailRideMeshGenerator : MeshGenerator
{
	public GameObject guideTubesCrossbeamGO;

	private ShapeExtruder topBeamExtruder;

	private BoxExtruder bottomBeamExtruder;

	private TubeExtruder topGuideTubeExtruder;

	private TubeExtruder bottomGuideTubeExtruder;

	private BoxExtruder collisionMeshExtruder;

	private const float bottomBeamOffsetY = -0.164104f;

	private const float bottomBeamWidth = 0.03937f;

	private const float bottomBeamHeight = 0.025795f;

	private const float topGuideTubeRadius = 0.005254f;

	private const int topGuideTubeVertCount = 8;

	private const float topGuideTubeOffsetY = -0.118279f;

	private const float topGuideTubeOffsetSide = 0.026147f;

	private const float bottomGuideTubeRadius = 0.002948f;

	private const int bottomGuideTubeVertCount = 5;

	private const float bottomGuideTubeOffsetY = -0.135892f;

	private const float bottomGuideTubeOffsetSide = 0.036703f;

	private const float buildVolumeWidth = 0.6f;

	private const float buildVolumeHeight = 0.75f;

	private const float guideTubesCrossbeamSpacing = 1f / 6f;

	protected override void Initialize()
	{
		base.Initialize();
		// The track is as wide as the bottom beam, 0.03937. The collision box built in prepare
		// reads this value, so it must be set before prepare runs.
		trackWidth = bottomBeamWidth;
		crossBeamSpacing = 1f / 3f;
		bendCrossBeamsToTrackShape = true;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		topBeamExtruder = new ShapeExtruder();
		// The profile is symmetric about x = 0 and 2 × 0.019685 = 0.03937 wide, which matches
		// bottomBeamWidth. Its top corners are chamfered by 0.003937, and it reaches down to
		// -0.025795, the same as bottomBeamHeight.
		topBeamExtruder.setShape(new Vector3[6]
		{
			new Vector3(0.015748f, 0f, 0f),
			new Vector3(0.019685f, -0.003937f, 0f),
			new Vector3(0.019685f, -0.025795f, 0f),
			new Vector3(-0.019685f, -0.025795f, 0f),
			new Vector3(-0.019685f, -0.003937f, 0f),
			new Vector3(-0.015748f, 0f, 0f)
		});
		topBeamExtruder.setUV(15, 14);
		bottomBeamExtruder = new BoxExtruder(bottomBeamWidth, bottomBeamHeight);
		bottomBeamExtruder.setUV(15, 14);
		topGuideTubeExtruder = new TubeExtruder(0.005254f, 8);
		topGuideTubeExtruder.setUV(14, 14);
		bottomGuideTubeExtruder = new TubeExtruder(0.002948f, 5);
		bottomGuideTubeExtruder.setUV(14, 14);
		// The collision box takes trackWidth from Initialize and is 0.175 tall. sampleAt uses that
		// height to centre the box.
		collisionMeshExtruder = new BoxExtruder(trackWidth, 0.175f);
		buildVolumeMeshExtruder = new BoxExtruder(0.6f, 0.75f);
		buildVolumeMeshExtruder.closeEnds = true;
		// Only these four extruders are registered as model extruders, and they are the same four
		// that getMesh combines. The collision and build-volume boxes stay out of the visible
		// mesh.
		setModelExtruders(new Extruder[4] { topBeamExtruder, bottomBeamExtruder, topGuideTubeExtruder, bottomGuideTubeExtruder });
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 centerPos = getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		// The side direction is perpendicular to both the normal and the tangent, and it is
		// normalised so that the sideways offsets below are true distances.
		Vector3 sideDir = Vector3.Cross(normal, tangentPoint).normalized;
		topBeamExtruder.extrude(centerPos, tangentPoint, normal);
		// Subtracting the normal times a negative offset moves the beam along +normal. For
		// example, with centerPos (0,0,0) and normal (0,1,0) the beam lands at (0,0.164104,0).
		bottomBeamExtruder.extrude(centerPos - normal * -0.164104f, tangentPoint, normal);
		// Both guide tubes are moved along +normal (0.118279 and 0.135892) and along +sideDir
		// (0.026147 and 0.036703), so each one lies on the same side of the beam.
		topGuideTubeExtruder.extrude(centerPos - normal * -0.118279f + sideDir * 0.026147f, tangentPoint, normal);
		bottomGuideTubeExtruder.extrude(centerPos - normal * -0.135892f + sideDir * 0.036703f, tangentPoint, normal);
		// Centring the box at half its height along the normal makes it span from the pivot to
		// 0.175 along the normal.
		collisionMeshExtruder.extrude(centerPos + normal * (collisionMeshExtruder.height / 2f), tangentPoint, normal);
	}

	protected override MeshGenerator.CrossbeamData instantiateCrossbeams(TrackSegment4 trackSegment)
	{
		MeshGenerator.CrossbeamData result = base.instantiateCrossbeams(trackSegment);
		// The guide-tube brackets are added at 1/6 spacing into the same CrossbeamData that the
		// base pass filled, so both sets end up in one result.
		instantiatePositionedCrossbeams(trackSegment, result, getCrossBeamVariationGuideTubes, 1f / 6f);
		return result;
	}

	/// <summary>
	/// Ignores both arguments and returns the same object for every beam. Because it is virtual, a
	/// subclass can vary the object per beam.
	/// </summary>
	protected virtual GameObject getCrossBeamVariationGuideTubes(TrackSegment4 trackSegment, int beamNumber)
	{
		return guideTubesCrossbeamGO;
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(topBeamExtruder, bottomBeamExtruder, topGuideTubeExtruder, bottomGuideTubeExtruder)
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

	public override float trackOffsetY()
	{
		return 0.2f;
	}

	public override float getSupportOffsetY()
	{
		return 0.185f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.185f;
	}

	protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
	{
		return -0.17f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.7f;
	}

	public override float getTunnelHeight()
	{
		return 0.85f;
	}

	/// <summary>
	/// Returns zero, so no rail half-height is applied.
	/// </summary>
	protected override float railHalfHeight()
	{
		return 0f;
	}
}
