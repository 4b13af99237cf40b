/*
 * Builds the visible track mesh for this coaster type from three extruded profiles: a smoothed
 * eight-corner center tube and two six-sided side tubes. Alongside them it extrudes a flat plane
 * that serves only as the collision mesh, and keeps a box extruder for the build volume. prepare
 * creates fresh extruders for a segment and registers the three visible ones with the base class.
 * sampleAt takes one position t and places every profile in the frame built from the segment's
 * normal and tangent. getMesh and getCollisionMesh then convert the results into the target
 * object's local space.
 */
using UnityEngine;

public class FloorlessCoasterMeshGenerator : MeshGenerator {
	private ShapeExtruder centerTubeExtruder;
	private TubeExtruder leftTubeExtruder;
	private TubeExtruder rightTubeExtruder;

	public GameObject crossBeamVariationGO;

	/// <summary>
	/// Shared by both side tubes and also returned by railHalfHeight, so the rail half height
	/// always equals the tube radius.
	/// </summary>
	private const float sideTubesRadius = 0.02665f;
	private const int sideTubesVertCount = 6;
	/// <summary>
	/// Serves as the outer extent of the center tube profile and, in sampleAt, as the distance that
	/// pushes lift extruders out past the tube.
	/// </summary>
	private const float centerTubeRadius = 0.09385f;

	private PlaneExtruder collisionMeshExtruder;
	
	private const float buildVolumeWidth = 0.95f;
	private const float buildVolumeHeight = 0.85f;
	
	protected override void Initialize() {
		base.Initialize();
		// Distance between the two side tube centers; sampleAt puts each tube trackWidth/2 from
		// the pivot, which is 0.22617 on each side.
		trackWidth = 0.45234f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

	// ------ Center tube
		centerTubeExtruder= new ShapeExtruder();
		// Chamfered square traced around its outline: flat faces at ±0.09385 with cut corners at
		// ±0.08746. Passing true turns on face smoothing, so each corner gets one vertex with an
		// averaged normal.
		centerTubeExtruder.setShape(new Vector3[] {
			new Vector3(-centerTubeRadius, 0.08746f, 0),
			new Vector3(-0.08746f, centerTubeRadius, 0),
			new Vector3(0.08746f, centerTubeRadius, 0),
			new Vector3(centerTubeRadius, 0.08746f, 0),

			//decrease y
			new Vector3(centerTubeRadius, -0.08746f, 0),
			new Vector3(0.08746f, -centerTubeRadius, 0),
			new Vector3(-0.08746f, -centerTubeRadius, 0),
			new Vector3(-centerTubeRadius, -0.08746f, 0)
		}, true);
		centerTubeExtruder.setUV(15, 14);
		centerTubeExtruder.closeEnds = true;

	// ----------- Left rail
		leftTubeExtruder = new TubeExtruder(FloorlessCoasterMeshGenerator.sideTubesRadius, FloorlessCoasterMeshGenerator.sideTubesVertCount);
		leftTubeExtruder.setUV(15, 14);
		leftTubeExtruder.closeEnds = true;

	// ----------- Right rail
		rightTubeExtruder = new TubeExtruder(FloorlessCoasterMeshGenerator.sideTubesRadius, FloorlessCoasterMeshGenerator.sideTubesVertCount);
		rightTubeExtruder.setUV(15, 14);
		rightTubeExtruder.closeEnds = true;
		
		// The collision plane is centered on the pivot and spans the full trackWidth. It is not a
		// model extruder, so getMesh leaves it out.
		this.collisionMeshExtruder = new PlaneExtruder(this.trackWidth, false);
		
		// Only the three visible tubes are registered; the collision and build volume extruders
		// stay separate.
		this.setModelExtruders(new Extruder[] {centerTubeExtruder, leftTubeExtruder, rightTubeExtruder});

		this.buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		this.buildVolumeMeshExtruder.closeEnds = true;
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t) {
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 middlePoint = this.getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		// Points sideways across the track. It is normalized so that trackWidth/2 is a true
		// distance even when normal and tangent are not exactly perpendicular.
		Vector3 spanningVector = Vector3.Cross(normal, tangent).normalized;

		Vector3 leftPoint = middlePoint+spanningVector*trackWidth/2;
		Vector3 rightPoint = middlePoint-spanningVector*trackWidth/2;

		// Only the center tube is lifted along the normal, by 0.1367. The side tubes stay level
		// with the pivot.
		Vector3 centerTubeMiddlePoint = middlePoint+normal*getCenterPointOffsetY();

		this.centerTubeExtruder.extrude(centerTubeMiddlePoint, tangent, normal);
		this.leftTubeExtruder.extrude(leftPoint, tangent, normal);
		this.rightTubeExtruder.extrude(rightPoint, tangent, normal);
		this.collisionMeshExtruder.extrude(middlePoint, tangent, normal);
		
		foreach(Extruder liftExtruder in this.liftExtruders) {
			// Centers each lift extruder beyond the center tube by centerTubeRadius plus half the
			// lift height; with chainLiftHeight 0.1 that is 0.09385 + 0.05 = 0.14385 against the
			// normal.
			liftExtruder.extrude(centerTubeMiddlePoint - normal*(centerTubeRadius+chainLiftHeight/2), tangent, normal);
		}
	}

	protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber) {
		// Beams 0, 4, 8 and so on use crossBeamVariationGO; every other beam number defers to the
		// base class.
		return (beamNumber % 4 == 0) ? crossBeamVariationGO : base.getCrossbeamVariation(trackSegment, beamNumber);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return this.collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Extruder getBuildVolumeMeshExtruder() {
		return this.buildVolumeMeshExtruder;
	}

	public override Mesh getMesh(GameObject putMeshOnGO) {
		MeshCombiner meshCombiner = MeshCombiner.start();
		meshCombiner.add(new Extruder[] {centerTubeExtruder, leftTubeExtruder, rightTubeExtruder});
		// Extruded vertices are in world space; worldToLocalMatrix maps them into putMeshOnGO's
		// local space.
		return meshCombiner.end(putMeshOnGO.transform.worldToLocalMatrix); 
	}

	public override float getSupportOffsetY() {
		return .08f;
	}
	public override float getCenterPointOffsetY() {
		return .1367f;
	}
	public override float trackOffsetY() {
		return .15f+.08f; //.23
	}
	public override float getTunnelOffsetY() {
		return .19f;
	}
	public override float getTunnelWidth(TrackSegment4 trackSegment, float t) {
		return .925f;
	}
	public override float getTunnelHeight() {
		return 1.04f;
	}
	
	protected override float railHalfHeight() {return sideTubesRadius; }
}
