/*
 * Builds a tube track with two side rails and two larger tubes offset along the normal, plus a
 * flat collision plane. prepare creates capped extruders on every call, so it must run before
 * sampleAt. sampleAt places each tube for one parameter t using the pivot, normal, tangent and
 * side direction. Crossbeams come in three passes into one result: the base beams, then mid beams
 * every 0.2, then pipe brackets every 1. getCrossBeamOffsetY and getSupportOffsetY return the same
 * offsets used for the centre and bottom tubes.
 */
using UnityEngine;

public class GigaCoasterMeshGenerator : MeshGenerator
{
	public GameObject midBeamGO;

	public GameObject pipeBracketGO;

	private TubeExtruder centerTubeExtruder;

	private TubeExtruder bottomTubeExtruder;

	private TubeExtruder leftTubeExtruder;

	private TubeExtruder rightTubeExtruder;

	private PlaneExtruder collisionMeshExtruder;

	private const float sideTubesRadius = 0.023f;

	private const int sideTubesVertCount = 6;

	private const float centerTubeRadius = 0.05856f;

	private const int centerTubeVertCount = 8;

	private const float centerTubeOffsetY = 0.16028f;

	private const float bottomTubeRadius = 0.06745f;

	private const int bottomTubeVertCount = 8;

	private const float bottomTubeOffsetY = 0.30725f;

	private const float buildVolumeHeight = 1f;

	private const float midBeamSpacing = 0.2f;

	protected override void Initialize()
	{
		base.Initialize();
		trackWidth = 0.36928f;
		crossBeamSpacing = 1f / 6f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		centerTubeExtruder = new TubeExtruder(0.05856f, 8);
		centerTubeExtruder.setUV(14, 15);
		// closeEnds caps the tube at both ends of the sweep; the other three tubes do the same.
		centerTubeExtruder.closeEnds = true;
		bottomTubeExtruder = new TubeExtruder(0.06745f, 8);
		bottomTubeExtruder.setUV(14, 14);
		bottomTubeExtruder.closeEnds = true;
		leftTubeExtruder = new TubeExtruder(0.023f, 6);
		leftTubeExtruder.setUV(15, 14);
		leftTubeExtruder.closeEnds = true;
		rightTubeExtruder = new TubeExtruder(0.023f, 6);
		rightTubeExtruder.setUV(15, 14);
		rightTubeExtruder.closeEnds = true;
		// The collision plane is as wide as trackWidth, which is the spacing between the two side
		// rail centres.
		collisionMeshExtruder = new PlaneExtruder(trackWidth);
		buildVolumeMeshExtruder = new BoxExtruder(trackWidth, 1f);
		buildVolumeMeshExtruder.closeEnds = true;
		// These four are the model extruders that getMesh combines. The collision plane is kept
		// separate.
		setModelExtruders(new Extruder[4] { centerTubeExtruder, bottomTubeExtruder, leftTubeExtruder, rightTubeExtruder });
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 centerPos = getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		// The side direction is normalised so that trackWidth / 2 = 0.18464 is a true distance for
		// each rail.
		Vector3 sideDir = Vector3.Cross(normal, tangentPoint).normalized;
		Vector3 leftPos = centerPos + sideDir * trackWidth / 2f;
		Vector3 rightPos = centerPos - sideDir * trackWidth / 2f;
		// The offset 0.16028 along the normal matches getCrossBeamOffsetY, so crossbeams meet the
		// centre tube.
		centerTubeExtruder.extrude(centerPos + normal * 0.16028f, tangentPoint, normal);
		// The offset 0.30725 along the normal matches getSupportOffsetY, so supports attach at the
		// bottom tube.
		bottomTubeExtruder.extrude(centerPos + normal * 0.30725f, tangentPoint, normal);
		leftTubeExtruder.extrude(leftPos, tangentPoint, normal);
		rightTubeExtruder.extrude(rightPos, tangentPoint, normal);
		collisionMeshExtruder.extrude(centerPos, tangentPoint, normal);
		foreach (Extruder liftExtruder in liftExtruders)
		{
			// Each lift extruder is moved back along the normal from the pivot by half of
			// chainLiftHeight.
			liftExtruder.extrude(centerPos - normal * (chainLiftHeight / 2f), tangentPoint, normal);
		}
	}

	protected override MeshGenerator.CrossbeamData instantiateCrossbeams(TrackSegment4 trackSegment)
	{
		MeshGenerator.CrossbeamData result = base.instantiateCrossbeams(trackSegment);
		// The fourth argument is the spacing, 0.2, the same value as midBeamSpacing. Results are
		// added to those from the base pass.
		instantiatePositionedCrossbeams(trackSegment, result, getMidBeamVariation, 0.2f);
		// The pipe brackets use spacing 1 and go into the same result after the mid beams.
		instantiatePositionedCrossbeams(trackSegment, result, getPipeBracketVariation, 1f);
		return result;
	}

	/// <summary>
	/// Ignores both arguments, so every mid beam uses the same object.
	/// </summary>
	private GameObject getMidBeamVariation(TrackSegment4 trackSegment, int beamNumber)
	{
		return midBeamGO;
	}

	/// <summary>
	/// Ignores both arguments, so every pipe bracket uses the same object.
	/// </summary>
	private GameObject getPipeBracketVariation(TrackSegment4 trackSegment, int beamNumber)
	{
		return pipeBracketGO;
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(centerTubeExtruder, bottomTubeExtruder, leftTubeExtruder, rightTubeExtruder)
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

	public override float getCrossBeamOffsetY()
	{
		return 0.16028f;
	}

	public override float getSupportOffsetY()
	{
		return 0.30725f;
	}

	public override float trackOffsetY()
	{
		return 0.38f;
	}

	protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
	{
		return -0.36f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.2f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.7f;
	}

	public override float getTunnelHeight()
	{
		return 1f;
	}

	protected override float railHalfHeight()
	{
		// Matches the side tube radius, 0.023.
		return 0.023f;
	}
}
