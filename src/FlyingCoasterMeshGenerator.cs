/*
 * Builds the track mesh for a coaster that hangs below its rail. It follows the same layout as the
 * floorless generator: a smoothed center tube, two six-sided side tubes, a collision plane and a
 * build volume box. The differences are that getInverted returns -1 and the center point offset is
 * negative, so the center tube sits against the track normal. Lift extruders are also placed and
 * oriented with the sign flipped. prepare must run before sampleAt, because sampleAt extrudes into
 * the extruders that prepare creates.
 */
using UnityEngine;

public class FlyingCoasterMeshGenerator : MeshGenerator {
	public GameObject crossBeamVariationGO;

	private ShapeExtruder centerTubeExtruder;
	private TubeExtruder leftTubeExtruder;
	private TubeExtruder rightTubeExtruder;

	/// <summary>
	/// Radius of both side tubes, also reported by railHalfHeight.
	/// </summary>
	private const float sideTubesRadius = 0.02665f;
	private const int sideTubesVertCount = 6;

	private PlaneExtruder collisionMeshExtruder;
	
	private const float buildVolumeWidth = 0.95f;
	private const float buildVolumeHeight = -0.8f;
	/// <summary>
	/// Gap between the center tube middle and the near edge of a lift extruder, added to half the
	/// lift height in sampleAt.
	/// </summary>
	private const float liftOffset = 0.093845f;
	
	protected override void Initialize() {
		base.Initialize();
		// Spacing of the two side tube centers; sampleAt offsets each one by half of it.
		trackWidth = 0.45234f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);

		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

	// --------------- Center Tube
		centerTubeExtruder= new ShapeExtruder();
		// Chamfered outline that is slightly off-center: x runs from -0.09067 to 0.09702 and y
		// from -0.09845 to 0.08924. Face smoothing is on, so there is one vertex per corner.
		centerTubeExtruder.setShape(new Vector3[] {
			new Vector3(-0.09067f, 0.08286f, 0f ),
			new Vector3(-0.08429f, 0.08924f, 0f ),

			new Vector3(0.09064f, 0.08924f, 0f ),
			new Vector3(0.09702f, 0.08286f, 0f ),

			new Vector3(0.09702f, -0.09207f, 0f ),
			new Vector3(0.09064f, -0.09845f, 0f ),

			new Vector3(-0.08429f, -0.09845f, 0f ),
			new Vector3(-0.09067f, -0.09207f, 0f )
		}, true);
		centerTubeExtruder.setUV(15, 14);
		centerTubeExtruder.closeEnds = true;

	// --------------- Left rail
		leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		leftTubeExtruder.setUV(15, 14);
		leftTubeExtruder.closeEnds = true;

	// --------------- Right rail
		rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		rightTubeExtruder.setUV(15, 14);
		rightTubeExtruder.closeEnds = true;
		
		this.collisionMeshExtruder = new PlaneExtruder(this.trackWidth, false);
		
		this.buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		this.buildVolumeMeshExtruder.closeEnds = true;

		// The collision plane and build volume box are kept out of the model extruders, so getMesh
		// combines only the three tubes.
		this.setModelExtruders(new Extruder[] {centerTubeExtruder, leftTubeExtruder, rightTubeExtruder});
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t) {
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 middlePoint = this.getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		// Sideways unit vector across the track, used to place the side tubes trackWidth/2 left
		// and right of the pivot.
		Vector3 spanningVector = Vector3.Cross(normal, tangent).normalized;

		Vector3 leftPoint = middlePoint+spanningVector * trackWidth/2;
		Vector3 rightPoint = middlePoint-spanningVector*trackWidth/2;

		// getCenterPointOffsetY is -0.13674 here, so the center tube lies 0.13674 against the
		// normal, on the opposite side from the floorless layout.
		Vector3 centerTubeMiddlePoint = middlePoint+normal*this.getCenterPointOffsetY();

		this.centerTubeExtruder.extrude(centerTubeMiddlePoint, tangent, normal);
		this.leftTubeExtruder.extrude(leftPoint, tangent, normal);
		this.rightTubeExtruder.extrude(rightPoint, tangent, normal);
		this.collisionMeshExtruder.extrude(middlePoint, tangent, normal);

		foreach(Extruder liftExtruder in this.liftExtruders) {
			// Both the offset and the lift's normal are multiplied by getInverted() (-1). The lift
			// therefore ends up at centerTubeMiddlePoint + normal*(0.093845 + chainLiftHeight/2),
			// moving back toward the pivot, and is extruded with a flipped normal.
			liftExtruder.extrude(centerTubeMiddlePoint - normal*(liftOffset+chainLiftHeight/2)*getInverted(), tangent, normal*getInverted());
		}
	}
	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		// Adds nothing to the base behavior.
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber) {
		// Every fourth beam number uses crossBeamVariationGO; the others come from the base class.
		return (beamNumber % 4 == 0) ? crossBeamVariationGO : base.getCrossbeamVariation(trackSegment, beamNumber);
	}
	
	public override Mesh getMesh(GameObject putMeshOnGO) {
		MeshCombiner meshCombiner = MeshCombiner.start();
		meshCombiner.add(new Extruder[] {centerTubeExtruder, leftTubeExtruder, rightTubeExtruder});
		// Converts the combined world-space tube geometry into putMeshOnGO's local space.
		return meshCombiner.end(putMeshOnGO.transform.worldToLocalMatrix); 
	}


	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return this.collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder() {
		return this.buildVolumeMeshExtruder;
	}

	public override float getCenterPointOffsetY() {
		return -.13674f;
	}

	public override float trackOffsetY() {
		// 0.15 + 1 = 1.15.
		return .15f+1f; //1.15
	}
	protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment) {
		return 0.22f;
	}

	public override float getTunnelOffsetY() {
		// 0.06 + 0.16 = 0.22, the same value that getBuildVolumeOffsetY returns.
		return .06f+.16f; //0.22
	}
	
	public override float getTunnelWidth(TrackSegment4 trackSegment, float t) {
		return .98f;
	}

	public override float getTunnelHeight() {
		return 0.8f;
	}
	protected override float railHalfHeight() {return sideTubesRadius; }
	public override float getSupportOffsetY() {
		return -.1f;
	}
	public override int getInverted() {
		// Read in sampleAt to flip the lift extruder's offset and normal.
		return -1;
	}
}
