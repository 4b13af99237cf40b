/*
 * Builds the track for this coaster type from two open beam profiles that share one extrusion
 * origin, since each profile carries its own sideways offset. For segments flagged
 * isMagneticKicker it also extrudes two thin boxes, one on each side. It adds an extra set of
 * crossbeams that all use one variant object, and it has no collision mesh. prepare decides which
 * extruders exist from the segment flag, and sampleAt checks the same flag, so both must see the
 * same segment state.
 */
using UnityEngine;

public class FourDCoasterMeshGenerator : MeshGenerator {
	private ShapeExtruder leftBeamExtruder, rightBeamExtruder;
	/// <summary>
	/// Set only for magnetic kicker segments; prepare resets them to null for all other segments.
	/// </summary>
	private BoxExtruder magneticKickerExtruderLeft, magneticKickerExtruderRight;

	public GameObject crossBeamVariantGO;
	const float buildVolumeWidth = 1.8f;
	const float buildVolumeHeight = 0.7f;
	const float magneticKickerHeight = 0.09f;
	const float magneticKickerWidth = 0.01f;
	/// <summary>
	/// Sideways distance of each kicker box from the pivot along the spanning vector; the left box
	/// goes to +0.312885 and the right box to -0.312885.
	/// </summary>
	const float magneticKickerSideOffset = 0.31288502f;
	/// <summary>
	/// Distance the kicker boxes are raised along the normal above the pivot.
	/// </summary>
	const float magneticKickerNormalOffset = 0.045f;

	protected override void Initialize() {
		base.Initialize();
		trackWidth = 0.48f;
	}
	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);

		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

		this.leftBeamExtruder = new ShapeExtruder();
		// Left beam outline, spanning x -0.359966 to -0.225804 and y 0 to 0.18072. Face smoothing
		// is off, so every corner gets two vertices and the edges stay hard.
		leftBeamExtruder.setShape(new Vector3[] {
			new Vector3(-0.359966f,0.011548f,0f),  new Vector3(-0.305404f,0.011548f,0f),  new Vector3(-0.305404f,0.169172f,0f),  new Vector3(-0.359966f,0.169172f,0f),
			new Vector3(-0.359966f,0.18072f,0f),
			new Vector3(-0.225804f,0.18072f,0f),
			new Vector3(-0.225959f,0.169172f,0f),
			new Vector3(-0.280211f,0.169172f,0f), 
			new Vector3(-0.280211f,0.04791f,0f),  new Vector3(-0.225804f,0.04791f,0f),  new Vector3(-0.225804f,0f,0f),
			new Vector3(-0.359966f,0,0f)
		}, false);
		leftBeamExtruder.setUV(15, 14);

		this.rightBeamExtruder = new ShapeExtruder();
		// Right beam outline, spanning x 0.225804 to 0.359966 at the same heights as the left
		// beam, also with hard edges.
		rightBeamExtruder.setShape(new Vector3[] {
			new Vector3(0.225804f,0.04791f,0f),
			new Vector3(0.268047f,0.04791f,0f),
			new Vector3(0.268047f,0.169172f,0f),
			new Vector3(0.225959f,0.169172f,0f),
			new Vector3(0.225804f,0.18072f,0f),  new Vector3(0.359966f,0.18072f,0f),  new Vector3(0.359966f,0.169172f,0f),  new Vector3(0.305404f,0.169172f,0f),  new Vector3(0.305404f,0.011548f,0f),  new Vector3(0.359966f,0.011548f,0f),
			new Vector3(0.359966f,0,0f),  new Vector3(0.225804f,0,0f)
		}, false);
		rightBeamExtruder.setUV(15, 14);

		this.buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		this.buildVolumeMeshExtruder.closeEnds = true;

		// Kicker boxes are created fresh in each prepare, and only when the segment is flagged.
		// Otherwise they are nulled so stale boxes from an earlier segment are not extruded again.
		if (trackSegment.isMagneticKicker) {
			this.magneticKickerExtruderLeft = new BoxExtruder(magneticKickerWidth, magneticKickerHeight);
			magneticKickerExtruderLeft.closeEnds = true;
			magneticKickerExtruderLeft.closeTop = false;
			magneticKickerExtruderLeft.setUV(0, 6);
			this.magneticKickerExtruderRight = new BoxExtruder(magneticKickerWidth, magneticKickerHeight);
			magneticKickerExtruderRight.closeEnds = true;
			magneticKickerExtruderRight.closeTop = false;
			magneticKickerExtruderRight.setUV(0, 6);
		} else {
			this.magneticKickerExtruderLeft = null;
			this.magneticKickerExtruderRight = null;
		}
		
		
		
		// The same flag selects either two or four model extruders.
		this.setModelExtruders(trackSegment.isMagneticKicker ?
			new Extruder[] {leftBeamExtruder, rightBeamExtruder, magneticKickerExtruderLeft, magneticKickerExtruderRight} :
			new Extruder[] {leftBeamExtruder, rightBeamExtruder});
	}		
	

	public override void sampleAt(TrackSegment4 trackSegment, float t) {
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 middlePoint = this.getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		
		Vector3 spanningVector = Vector3.Cross(normal, tangent).normalized;
			
		Vector3 centerTubeMiddlePoint = middlePoint+normal*this.getCenterPointOffsetY();
		// Both beams use the same origin because their profiles already contain the left and right
		// offsets.
		leftBeamExtruder.extrude(centerTubeMiddlePoint, tangent, normal);
		rightBeamExtruder.extrude(centerTubeMiddlePoint, tangent, normal);

		if (trackSegment.isMagneticKicker) {
			Vector3 leftPoint = middlePoint+normal*magneticKickerNormalOffset+spanningVector*(magneticKickerSideOffset);
			magneticKickerExtruderLeft.extrude(leftPoint, tangent, normal);
			
			Vector3 rightPoint = middlePoint+normal*magneticKickerNormalOffset-spanningVector*magneticKickerSideOffset;
			magneticKickerExtruderRight.extrude(rightPoint, tangent, normal);
		}

		foreach(Extruder liftExtruder in this.liftExtruders) {
			// This works out to centerTubeMiddlePoint + normal*(chainLiftHeight/2 - 0.18072); with
			// chainLiftHeight 0.1 that is 0.13072 against the normal, and the lift is extruded
			// with a reversed normal.
			liftExtruder.extrude(centerTubeMiddlePoint-normal*(-chainLiftHeight/2-getCrossBeamOffsetY()), tangent, -normal);
		}
	}
	protected override MeshGenerator.CrossbeamData instantiateCrossbeams(TrackSegment4 trackSegment) {
		MeshGenerator.CrossbeamData data = base.instantiateCrossbeams(trackSegment);
		// Keeps the base crossbeams and adds a further positioned set whose object always comes
		// from getMidBeamVariation.
		instantiatePositionedCrossbeams(trackSegment, data, this.getMidBeamVariation, 1f);
		return data;
	}
	private GameObject getMidBeamVariation(TrackSegment4 trackSegment, int beamNumber) {
		// Ignores both arguments, so every added mid beam uses crossBeamVariantGO.
		return this.crossBeamVariantGO;
	}

	public override Mesh getMesh(GameObject putMeshOnGO) {
		MeshCombiner meshCombiner = MeshCombiner.start();
		meshCombiner.add(new Extruder[] {leftBeamExtruder, rightBeamExtruder,
			magneticKickerExtruderLeft, magneticKickerExtruderRight
		});
		return meshCombiner.end(putMeshOnGO.transform.worldToLocalMatrix); 
	}
	
	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		// This track type has no collision mesh.
		return null;
	}
	
	
	public override Extruder getBuildVolumeMeshExtruder() {
		return this.buildVolumeMeshExtruder;
	}

	public override float trackOffsetY() {
		return .8f; //4d offset
	}
	public override float getCrossBeamOffsetY() {
		// Equal to the beam profiles' top edge at y 0.18072, negated; getSupportOffsetY returns
		// the same value.
		return -.18072f;
	}
	public override float getFrictionWheelOffsetY() {
		return 0.15072f;
	}
	public override float getSupportOffsetY() {
		return -.18072f;
	}
	protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment) {
		return -0.54999995f;
	}
	public override float getTunnelOffsetY() {
		return .21f;
	}
	
	public override float getTunnelWidth(TrackSegment4 trackSegment, float t) {
		// 1.54 + 0.28 = 1.82.
		return 1.54f+0.28f; //1.82
	}
	
	public override float getTunnelHeight() {
		return 0.77f;
	}
	/// <summary>
	/// Zero, unlike the tube-based generators, which return their side tube radius.
	/// </summary>
	protected override float railHalfHeight() { return 0f; }
	public override int getInverted() {
		return -1;
	}
}
