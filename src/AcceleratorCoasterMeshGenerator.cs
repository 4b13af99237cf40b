/*
 * Builds the extruded track mesh for a coaster in one of two layouts, chosen per segment in
 * prepare. Ordinary segments get three tubes. A HydraulicLaunchSystem segment gets four tubes, a
 * trench profile, a box, walkway borders, walkway planes and handrails. prepare records the layout
 * in trackType and creates that layout's extruders, sampleAt feeds each extruder one cross-section
 * per sample, and getMesh combines the model extruders into the main mesh. The walkway planes and
 * handrails are kept out of the main mesh and combined in afterExtrusion onto a child object with
 * walkwayMaterial. Every method that branches on trackType relies on prepare having run for the
 * same segment first.
 */
using System.Collections.Generic;
using UnityEngine;

public class AcceleratorCoasterMeshGenerator : MeshGenerator
{
	/// <summary>
	/// Crossbeam prefab returned for every beam on launch segments in place of the base variation.
	/// </summary>
	public GameObject launchCrossbeamGO;

	/// <summary>
	/// Second launch crossbeam prefab, placed at spacing 0.5 on top of the base crossbeams.
	/// </summary>
	public GameObject launchCrossbeam2GO;

	/// <summary>
	/// Prefab for the brake crossbeams that addCrossbeams merges into one mesh on launch segments.
	/// </summary>
	public GameObject launchBrakeCrossbeamGO;

	/// <summary>
	/// Material for the separate walkway object built in afterExtrusion; the main mesh and brake
	/// crossbeams use material instead.
	/// </summary>
	public Material walkwayMaterial;

	private TubeExtruder centerTubeExtruder;

	private TubeExtruder leftTubeExtruder;

	private TubeExtruder rightTubeExtruder;

	/// <summary>
	/// Flat strip trackWidth wide at the pivot, fed for both layouts and returned by
	/// getCollisionMesh.
	/// </summary>
	private PlaneExtruder collisionMeshExtruder;

	private TubeExtruder launchTopLeftTubeExtruder;

	private TubeExtruder launchTopRightTubeExtruder;

	private TubeExtruder launchBottomLeftTubeExtruder;

	private TubeExtruder launchBottomRightTubeExtruder;

	private ShapeExtruder launchCatchCarTrenchExtruder;

	private BoxExtruder launchBottomBoxExtruder;

	private TubeExtruder launchWalkwayLeftTopExtruder;

	private BoxExtruder launchWalkwayLeftBottomBorderExtruder;

	private TubeExtruder launchWalkwayRightTopExtruder;

	private BoxExtruder launchWalkwayRightBottomBorderExtruder;

	/// <summary>
	/// The two walkway planes and two handrail planes are fed in sampleAt but left out of
	/// setModelExtruders and getMesh; afterExtrusion combines them onto the walkway object.
	/// </summary>
	private PlaneExtruder leftWalkwayExtruder;

	private PlaneExtruder rightWalkwayExtruder;

	private PlaneExtruder leftHandrailExtruder;

	private PlaneExtruder rightHandrailExtruder;

	/// <summary>
	/// Geometry of the track parts, used by prepare and sampleAt. getCenterPointOffsetY and
	/// railHalfHeight restate launchTubesVerticalDistance and tubesRadius as literals.
	/// </summary>
	private const float launchTubesHorizontalDistance = 0.18339f;

	private const float launchTubesVerticalDistance = 0.25668f;

	private const float launchBottomBoxVerticalDistance = 0.22966f;

	private const float launchBottomBoxSize = 0.02786f;

	private const float launchWalkwayTopHorizontalDistance = 0.48413f;

	private const float launchWalkwayTopVerticalDistance = 0.01615f;

	private const float launchWalkwayBottomBorderHorizontalDistance = 0.48109f;

	private const float launchWalkwayBottomBorderVerticalDistance = 0.24786f;

	private const float walkwayWidth = 0.27287f;

	private const float walkwayHorizontalDistance = 0.3502f;

	private const float walkwayVerticalDistance = 0.26148f;

	private const float handrailHeight = 0.21692f;

	private const float handrailHorizontalDistance = 0.48413f;

	private const float handrailVerticalDistance = 0.12461f;

	private const float tubesRadius = 0.02583f;

	private const int tubesVertCount = 6;

	private const float buildVolumeWidth = 0.92f;

	private const float buildVolumeHeight = 0.8f;

	/// <summary>
	/// Set by prepare and read by sampleAt, getMesh, the crossbeam methods and afterExtrusion, so
	/// it matches only the segment that prepare last saw.
	/// </summary>
	private TrackType trackType = TrackType.NORMAL;

	protected override void Initialize()
	{
		base.Initialize();
		// Half of this width, 0.18339, is the sideways offset of the ordinary side rails, the same
		// value as launchTubesHorizontalDistance, so the side tubes of both layouts sit at the
		// same offset from the pivot.
		trackWidth = 0.36678f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		// The segment type alone picks the layout; launch segments get crossBeamSpacing 0.2
		// instead of 1/3 and crossbeams not bent to the track shape.
		if (trackSegment is HydraulicLaunchSystem)
		{
			trackType = TrackType.LAUNCH;
			crossBeamSpacing = 0.2f;
			bendCrossBeamsToTrackShape = false;
		}
		else
		{
			trackType = TrackType.NORMAL;
			crossBeamSpacing = 1f / 3f;
			bendCrossBeamsToTrackShape = true;
		}
		if (trackType == TrackType.NORMAL)
		{
			putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
			centerTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
			centerTubeExtruder.setUV(15, 14);
			centerTubeExtruder.closeEnds = true;
			leftTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
			leftTubeExtruder.setUV(15, 14);
			leftTubeExtruder.closeEnds = true;
			rightTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
			rightTubeExtruder.setUV(15, 14);
			rightTubeExtruder.closeEnds = true;
			// setModelExtruders registers the same three extruders that getMesh combines for this
			// layout.
			setModelExtruders(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder);
		}
		else
		{
			putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
			launchTopLeftTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
			launchTopLeftTubeExtruder.setUV(15, 14);
			launchTopLeftTubeExtruder.closeEnds = true;
			launchTopRightTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
			launchTopRightTubeExtruder.setUV(15, 14);
			launchTopRightTubeExtruder.closeEnds = true;
			launchBottomLeftTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
			launchBottomLeftTubeExtruder.setUV(15, 14);
			launchBottomLeftTubeExtruder.closeEnds = true;
			launchBottomRightTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
			launchBottomRightTubeExtruder.setUV(15, 14);
			launchBottomRightTubeExtruder.closeEnds = true;
			launchCatchCarTrenchExtruder = new ShapeExtruder();
			// Catch car trench cross-section as ten points, symmetric about x = 0 and 0.19068
			// wide, from -0.09534 to 0.09534.
			launchCatchCarTrenchExtruder.setShape(new Vector3[] { new Vector3(-0.09534f, 0.0364f, 0f), new Vector3(-0.06433f, 0.0364f, 0f), new Vector3(-0.03213f, 0.03144f, 0f), new Vector3(-0.03213f, -0.0512f, 0f), new Vector3(0.03213f, -0.0512f, 0f), new Vector3(0.03213f, 0.03144f, 0f), new Vector3(0.06433f, 0.0364f, 0f), new Vector3(0.09534f, 0.0364f, 0f), new Vector3(0.09534f, -0.06999f, 0f), new Vector3(-0.09534f, -0.06999f, 0f) }, false);
			launchCatchCarTrenchExtruder.setUV(6, 9);
			launchBottomBoxExtruder = new BoxExtruder(launchBottomBoxSize, launchBottomBoxSize);
			launchBottomBoxExtruder.setUV(15, 14);
			launchWalkwayLeftTopExtruder = new TubeExtruder(0.015f, 3);
			launchWalkwayLeftTopExtruder.setUV(15, 14);
			launchWalkwayRightTopExtruder = new TubeExtruder(0.015f, 3);
			launchWalkwayRightTopExtruder.setUV(15, 14);
			launchWalkwayLeftBottomBorderExtruder = new BoxExtruder(0.01761f, 0.03866f);
			launchWalkwayLeftBottomBorderExtruder.setUV(15, 14);
			launchWalkwayLeftBottomBorderExtruder.closeEnds = true;
			launchWalkwayRightBottomBorderExtruder = new BoxExtruder(0.01761f, 0.03866f);
			launchWalkwayRightBottomBorderExtruder.setUV(15, 14);
			launchWalkwayRightBottomBorderExtruder.closeEnds = true;
			leftWalkwayExtruder = new PlaneExtruder(walkwayWidth);
			// Walkway planes take the UV range from 0 to 0.7753906 and handrails from 0.7792969 to
			// 1, so the two do not overlap; getLength(0) supplies the segment length for the range
			// along the track.
			leftWalkwayExtruder.setUVRange(0f, 0.7753906f, trackSegment.getLength(0), 1f);
			leftHandrailExtruder = new PlaneExtruder(handrailHeight);
			leftHandrailExtruder.setUVRange(0.7792969f, 1f, trackSegment.getLength(0), 1f);
			rightWalkwayExtruder = new PlaneExtruder(walkwayWidth);
			rightWalkwayExtruder.setUVRange(0f, 0.7753906f, trackSegment.getLength(0), 1f);
			rightHandrailExtruder = new PlaneExtruder(handrailHeight);
			rightHandrailExtruder.setUVRange(0.7792969f, 1f, trackSegment.getLength(0), 1f);
			// The ten extruders registered here are the same ten getMesh combines for launch
			// segments; the walkway planes and handrails are not among them.
			setModelExtruders(launchTopLeftTubeExtruder, launchTopRightTubeExtruder, launchBottomLeftTubeExtruder, launchBottomRightTubeExtruder, launchCatchCarTrenchExtruder, launchBottomBoxExtruder, launchWalkwayLeftTopExtruder, launchWalkwayRightTopExtruder, launchWalkwayLeftBottomBorderExtruder, launchWalkwayRightBottomBorderExtruder);
		}
		// Created for both layouts because sampleAt always feeds it and getCollisionMesh always
		// reads it.
		collisionMeshExtruder = new PlaneExtruder(trackWidth);
		// Closed box 0.92 wide and 0.8 high, handed out through getBuildVolumeMeshExtruder.
		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		buildVolumeMeshExtruder.closeEnds = true;
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 position = getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		// Adding the binormal gives the left side and subtracting it gives the right, so each
		// left/right pair below mirrors around the pivot.
		Vector3 binormal = Vector3.Cross(normal, tangent).normalized;
		if (trackType == TrackType.NORMAL)
		{
			Vector3 leftRailPosition = position + binormal * trackWidth / 2f;
			Vector3 rightRailPosition = position - binormal * trackWidth / 2f;
			// getCenterPointOffsetY is 0.25668, so the center tube lies that far along the normal
			// from the pivot.
			Vector3 centerTubePosition = position + normal * getCenterPointOffsetY();
			centerTubeExtruder.extrude(centerTubePosition, tangent, normal);
			leftTubeExtruder.extrude(leftRailPosition, tangent, normal);
			rightTubeExtruder.extrude(rightRailPosition, tangent, normal);
		}
		else
		{
			// Top tubes sit at ±0.18339 sideways. Bottom tubes use the same sideways offsets plus
			// 0.25668 along the normal, so the bottom-left tube is at position + normal*0.25668 +
			// binormal*0.18339.
			launchTopLeftTubeExtruder.extrude(position + binormal * launchTubesHorizontalDistance, tangent, normal);
			launchTopRightTubeExtruder.extrude(position - binormal * launchTubesHorizontalDistance, tangent, normal);
			launchBottomLeftTubeExtruder.extrude(position + normal * launchTubesVerticalDistance + binormal * launchTubesHorizontalDistance, tangent, normal);
			launchBottomRightTubeExtruder.extrude(position + normal * launchTubesVerticalDistance - binormal * launchTubesHorizontalDistance, tangent, normal);
			launchCatchCarTrenchExtruder.extrude(position, tangent, normal);
			launchBottomBoxExtruder.extrude(position + normal * launchBottomBoxVerticalDistance, tangent, normal);
			launchWalkwayLeftTopExtruder.extrude(position + normal * launchWalkwayTopVerticalDistance + binormal * launchWalkwayTopHorizontalDistance, tangent, normal);
			launchWalkwayRightTopExtruder.extrude(position + normal * launchWalkwayTopVerticalDistance - binormal * launchWalkwayTopHorizontalDistance, tangent, normal);
			launchWalkwayLeftBottomBorderExtruder.extrude(position + normal * launchWalkwayBottomBorderVerticalDistance + binormal * launchWalkwayBottomBorderHorizontalDistance, tangent, normal);
			launchWalkwayRightBottomBorderExtruder.extrude(position + normal * launchWalkwayBottomBorderVerticalDistance - binormal * launchWalkwayBottomBorderHorizontalDistance, tangent, normal);
			leftWalkwayExtruder.extrude(position + normal * walkwayVerticalDistance + binormal * walkwayHorizontalDistance, tangent, normal);
			rightWalkwayExtruder.extrude(position + normal * walkwayVerticalDistance - binormal * walkwayHorizontalDistance, tangent, normal);
			// Handrails pass binormal where every other part passes normal, so their planes are
			// oriented by the sideways axis instead of lying flat like the walkway planes.
			leftHandrailExtruder.extrude(position + normal * handrailVerticalDistance + binormal * handrailHorizontalDistance, tangent, binormal);
			rightHandrailExtruder.extrude(position + normal * handrailVerticalDistance - binormal * handrailHorizontalDistance, tangent, binormal);
		}
		collisionMeshExtruder.extrude(position, tangent, normal);
		// In both layouts, lift extruders sit half the chain lift height against the normal from
		// the pivot.
		foreach (Extruder liftExtruder in liftExtruders)
		{
			liftExtruder.extrude(position - normal * (chainLiftHeight / 2f), tangent, normal);
		}
	}

	protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
	{
		// Launch segments use launchCrossbeamGO for every beam number; ordinary segments keep the
		// base choice.
		if (trackType == TrackType.LAUNCH)
		{
			return launchCrossbeamGO;
		}
		return base.getCrossbeamVariation(trackSegment, beamNumber);
	}

	/// <summary>
	/// Passed as the variation selector to instantiatePositionedCrossbeams; it ignores both
	/// arguments and always returns launchCrossbeam2GO.
	/// </summary>
	protected GameObject getCrossBeamVariation2(TrackSegment4 trackSegment, int beamNumber)
	{
		return launchCrossbeam2GO;
	}

	/// <summary>
	/// Selector for addCrossbeams; it ignores both arguments and always returns
	/// launchBrakeCrossbeamGO.
	/// </summary>
	protected GameObject getBrakeCrossBeamVariation(TrackSegment4 trackSegment, int beamNumber)
	{
		return launchBrakeCrossbeamGO;
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		if (trackType == TrackType.NORMAL)
		{
			// worldToLocalMatrix brings the combined geometry into putMeshOnGO's local space.
			return MeshCombiner.start().add(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
		}
		return MeshCombiner.start().add(launchTopLeftTubeExtruder, launchTopRightTubeExtruder, launchBottomLeftTubeExtruder, launchBottomRightTubeExtruder, launchCatchCarTrenchExtruder, launchBottomBoxExtruder, launchWalkwayLeftTopExtruder, launchWalkwayRightTopExtruder, launchWalkwayLeftBottomBorderExtruder, launchWalkwayRightBottomBorderExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	protected override CrossbeamData instantiateCrossbeams(TrackSegment4 trackSegment)
	{
		CrossbeamData crossbeamData = base.instantiateCrossbeams(trackSegment);
		// Launch segments add the second variation at spacing 0.5 to the data the base produced,
		// and both sets are returned together.
		if (trackType == TrackType.LAUNCH)
		{
			instantiatePositionedCrossbeams(trackSegment, crossbeamData, getCrossBeamVariation2, 0.5f);
		}
		return crossbeamData;
	}

	protected override void addCrossbeams(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.addCrossbeams(trackSegment, putMeshOnGO);
		// Ordinary segments stop after the base crossbeams.
		if (trackType == TrackType.NORMAL)
		{
			return;
		}
		// Brake crossbeams go into a fresh CrossbeamData rather than the base one, so they end up
		// as a mesh of their own; spacing is crossBeamSpacing, which is 0.2 on launch segments.
		CrossbeamData crossbeamData = default(CrossbeamData);
		crossbeamData.crossbeamInstances = new List<CrossbeamInstance>();
		crossbeamData.uv2 = new List<Vector2>();
		instantiatePositionedCrossbeams(trackSegment, crossbeamData, getBrakeCrossBeamVariation, crossBeamSpacing);
		// With no brake instances, no BrakeCrossbeams object is made and the segment's brakes
		// field is left as it was.
		if (crossbeamData.crossbeamInstances.Count <= 0)
		{
			return;
		}
		CombineInstance[] combineInstances = new CombineInstance[crossbeamData.crossbeamInstances.Count];
		for (int i = 0; i < crossbeamData.crossbeamInstances.Count; i++)
		{
			CrossbeamInstance crossbeamInstance = crossbeamData.crossbeamInstances[i];
			combineInstances[i].mesh = crossbeamInstance.mesh;
			// Each instance transform is composed with worldToLocalMatrix so the merged mesh lines
			// up under the child, whose local position and rotation are reset to zero and
			// identity.
			combineInstances[i].transform = putMeshOnGO.transform.worldToLocalMatrix * crossbeamInstance.transform;
		}
		Mesh sharedMesh = new Mesh
		{
			name = "AcceleratorCoasterMesh"
		};
		sharedMesh.CombineMeshes(combineInstances);
		// The child object is handed to the segment as its brakes. The cast holds because prepare
		// sets LAUNCH only for HydraulicLaunchSystem segments, as long as prepare ran for this
		// same segment.
		GameObject brakeCrossbeamsGO = new GameObject("BrakeCrossbeams");
		brakeCrossbeamsGO.transform.parent = putMeshOnGO.transform;
		brakeCrossbeamsGO.transform.localPosition = Vector3.zero;
		brakeCrossbeamsGO.transform.localRotation = Quaternion.identity;
		brakeCrossbeamsGO.AddComponent<MeshRenderer>().sharedMaterial = material;
		brakeCrossbeamsGO.AddComponent<MeshFilter>().sharedMesh = sharedMesh;
		combineInstances = null;
		(trackSegment as HydraulicLaunchSystem).brakes = brakeCrossbeamsGO;
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
		// Walkway planes and handrails become a child named Walkway with walkwayMaterial, in
		// putMeshOnGO's local space like the main mesh.
		if (trackType == TrackType.LAUNCH)
		{
			GameObject walkwayGO = new GameObject("Walkway")
			{
				transform = 
				{
					parent = putMeshOnGO.transform,
					localPosition = Vector3.zero,
					localRotation = Quaternion.identity
				}
			};
			walkwayGO.AddComponent<MeshRenderer>().sharedMaterial = walkwayMaterial;
			walkwayGO.AddComponent<MeshFilter>().mesh = MeshCombiner.start().add(leftWalkwayExtruder, rightWalkwayExtruder, leftHandrailExtruder, rightHandrailExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
		}
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		// Returns only the flat trackWidth strip, whatever the layout.
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	public override float getCenterPointOffsetY()
	{
		return 0.25668f;
	}

	public override float getCrossBeamOffsetY()
	{
		return 0f;
	}

	/// <summary>
	/// Fixed vertical offsets and tunnel size for this track; none depends on the segment or on t.
	/// </summary>
	public override float trackOffsetY()
	{
		return 0.32f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.28f;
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
		return 0.02583f;
	}

	/// <summary>
	/// NORMAL is the three-tube layout; LAUNCH is used only for HydraulicLaunchSystem segments.
	/// </summary>
	private enum TrackType
	{
		NORMAL,
		LAUNCH
	}
}
