/*
 * Builds a flat, lipped platform track with a single four-sided guide rail under its centre, and
 * puts two materials on the target renderer. prepare creates the extruders and must run before
 * sampleAt. For each t, sampleAt sweeps the platform at the pivot, and the rail and any lift
 * extruders at the centre-point offset. afterExtrusion adds an end marker object only on
 * block-brake segments. No collision mesh is produced.
 */
using UnityEngine;

public class GhostMansionRideMeshGenerator : MeshGenerator
{
	public Material tubeMaterial;

	public GameObject blockEndIndicatorGO;

	private ShapeExtruder topPlatformExtruder;

	private TubeExtruder guideRailExtruder;

	private const float sideTubesRadius = 0.01272f;

	private const int sideTubesVertCount = 4;

	private const float buildVolumeHeight = 0.7f;

	protected override void Initialize()
	{
		base.Initialize();
		trackWidth = 0.8048f;
		crossBeamSpacing = 1f / 6f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		// Material order is fixed: the main material first, then tubeMaterial.
		putMeshOnGO.GetComponent<Renderer>().sharedMaterials = new Material[2] { material, tubeMaterial };
		topPlatformExtruder = new ShapeExtruder();
		// The profile spans ±0.4024 = 0.8048, which matches trackWidth. It has raised lips 0.02028
		// high at each edge that slope down to the y = 0 deck between ±0.38732, and a flat
		// underside at -0.02586. getSupportOffsetY reuses that -0.02586 value.
		topPlatformExtruder.setShape(new Vector3[8]
		{
			new Vector3(-0.4024f, 0.02028f, 0f),
			new Vector3(-0.39271f, 0.02028f, 0f),
			new Vector3(-0.38732f, 0f, 0f),
			new Vector3(0.38732f, 0f, 0f),
			new Vector3(0.39271f, 0.02028f, 0f),
			new Vector3(0.4024f, 0.02028f, 0f),
			new Vector3(0.4024f, -0.02586f, 0f),
			new Vector3(-0.4024f, -0.02586f, 0f)
		});
		topPlatformExtruder.setUV(15, 14);
		guideRailExtruder = new TubeExtruder(0.01272f, 4);
		guideRailExtruder.setUV(14, 15);
		buildVolumeMeshExtruder = new BoxExtruder(trackWidth, 0.7f);
		buildVolumeMeshExtruder.closeEnds = true;
		setModelExtruders(new Extruder[2] { topPlatformExtruder, guideRailExtruder });
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 centerPos = getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		// The centre offset is -0.03592, so the rail and lifts sit 0.03592 against the normal,
		// below the deck.
		Vector3 position = centerPos + normal * getCenterPointOffsetY();
		topPlatformExtruder.extrude(centerPos, tangentPoint, normal);
		guideRailExtruder.extrude(position, tangentPoint, normal);
		foreach (Extruder liftExtruder in liftExtruders)
		{
			liftExtruder.extrude(position, tangentPoint, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
		// Only block-brake segments get an indicator. It is placed at t = 1, the end of the
		// segment.
		if (trackSegment.isBlockBrake)
		{
			Vector3 normal = trackSegment.getNormal(1f);
			Vector3 position = getTrackPivot(trackSegment.getPoint(1f, 0), normal);
			Vector3 tangentPoint = trackSegment.getTangentPoint(1f);
			GameObject indicator = Object.Instantiate(blockEndIndicatorGO);
			// Parenting to the mesh object keeps the indicator attached to this segment's
			// geometry.
			indicator.transform.parent = putMeshOnGO.transform;
			indicator.transform.position = position;
			// The up axis is the track normal negated and scaled by getInverted(), so the
			// indicator's up direction flips whenever getInverted() changes sign.
			indicator.transform.rotation = Quaternion.LookRotation(tangentPoint, -normal * getInverted());
		}
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		// The platform and the rail are added in two separate add calls.
		return MeshCombiner.start().add(topPlatformExtruder).add(guideRailExtruder)
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return null;
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	public override float trackOffsetY()
	{
		return 0.03f;
	}

	public override float getSupportOffsetY()
	{
		// Works out to 0 - (-0.03592) + 0.02586 = 0.06178.
		return 0f - getCenterPointOffsetY() + 0.02586f;
	}

	public override float getCenterPointOffsetY()
	{
		return -0.03592f;
	}

	public override float getRotationIndicatorOffsetY()
	{
		return 0f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.02f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.82f;
	}

	public override float getTunnelHeight()
	{
		return 0.75f;
	}

	protected override float railHalfHeight()
	{
		return 0f;
	}

	protected override bool useBrakeGraphics(TrackSegment4 trackSegment)
	{
		// Returning false turns off brake graphics for every segment of this ride.
		return false;
	}
}
