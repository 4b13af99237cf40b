/*
 * Builds a three-tube track with capped ends and the centre tube above the pivot, plus a flat
 * collision strip and a closed build-volume box. prepare creates the extruders for one segment and
 * sampleAt adds one cross-section per t. getMesh and getCollisionMesh build meshes from those
 * sections in putMeshOnGO's local space. After extrusion, a segment flagged isToggleSpinning also
 * gets a copy of an indicator prefab placed at its start (t = 0), parented to the mesh object.
 */
using UnityEngine;

public class InvertingSpinningCoasterMeshGenerator : MeshGenerator
{
	[SerializeField]
	private GameObject toggleSpinLockIndicatorGO;

	//constants
	private const float tubesRadius = 0.03421f;
	private const int tubesVertCount = 6;
	private const float buildVolumeWidth = 0.92f;
	private const float buildVolumeHeight = 1.05f;

	//extruders
	TubeExtruder centerTubeExtruder;
	TubeExtruder leftTubeExtruder;
	TubeExtruder rightTubeExtruder;
	PlaneExtruder collisionMeshExtruder;

	protected override void Initialize()
	{
		base.Initialize();
		trackWidth = 0.47472f;
		crossBeamSpacing = 0.33333334f;
		bendCrossBeamsToTrackShape = true;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		// A single material is used, because getMesh combines all three tubes in one add group.
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

		centerTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
		centerTubeExtruder.setUV(15, 14);
		// closeEnds caps each tube at both ends of the segment.
		centerTubeExtruder.closeEnds = true;

		leftTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
		leftTubeExtruder.setUV(15, 14);
		leftTubeExtruder.closeEnds = true;

		rightTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
		rightTubeExtruder.setUV(15, 14);
		rightTubeExtruder.closeEnds = true;

		collisionMeshExtruder = new PlaneExtruder(trackWidth, false);

		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
        ((BoxExtruder)buildVolumeMeshExtruder).closeEnds = true;

		setModelExtruders(new Extruder[]
		{
			centerTubeExtruder, leftTubeExtruder, rightTubeExtruder
		});
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 point = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		Vector3 left = Vector3.Cross(normal, tangent).normalized;

		Vector3 corner = point + left * trackWidth / 2f;
		Vector3 otherCorner = point - left * trackWidth / 2f;

		// getCenterPointOffsetY is +0.33222, so the centre tube lies 0.33222 along the normal from
		// the pivot.
		Vector3 center = point + normal * getCenterPointOffsetY();
		centerTubeExtruder.extrude(center, tangent, normal);
		leftTubeExtruder.extrude(corner, tangent, normal);
		rightTubeExtruder.extrude(otherCorner, tangent, normal);
		collisionMeshExtruder.extrude(point, tangent, normal);

		foreach (Extruder liftExtruder in liftExtruders)
		{
			// The lift is placed half its height along -normal from the pivot, keeping the normal
			// unflipped.
			liftExtruder.extrude(point-normal*(chainLiftHeight/2f), tangent, normal);
		}
	}	

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
		// Nothing is placed unless the segment is flagged and a prefab is assigned; each call that
		// passes this check adds a new copy.
		if (trackSegment.isToggleSpinning && toggleSpinLockIndicatorGO != null)
		{
			Vector3 normal = trackSegment.getNormal(0);
			Vector3 point = getTrackPivot(trackSegment.getPoint(0), normal);
			Vector3 tangent = trackSegment.getTangentPoint(0);

			GameObject indicator = (GameObject)Instantiate(toggleSpinLockIndicatorGO);
			// Parenting to putMeshOnGO makes the indicator follow the track object's transform.
			indicator.transform.parent = putMeshOnGO.transform;
			// getRotationIndicatorOffsetY returns getCrossBeamOffsetY, which is 0, so the
			// indicator sits on the pivot.
			indicator.transform.position = point + normal * getRotationIndicatorOffsetY();
			// Forward runs along the tangent at t = 0 and up points opposite the track normal.
			indicator.transform.rotation = Quaternion.LookRotation(tangent, -normal);
		}
    }
	
	public override Mesh getMesh(GameObject putMeshOnGO)
	{		
		return MeshCombiner.start()
			.add(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder)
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

	public override float getCenterPointOffsetY()
	{
		return 0.33222f;
	}

	public override float getRotationIndicatorOffsetY()
	{
		return getCrossBeamOffsetY();
	}

	public override float getCrossBeamOffsetY()
	{
		return 0;
	}

	public override float trackOffsetY()
	{
		// Evaluates to 0.41.
		return 0.4f + 0.01f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.2f + 0.15f;
	}

	protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
	{
		return -0.2f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 1f-0.01f;
	}

	public override float getTunnelHeight()
	{
		return 1.2f;
	}

	protected override float railHalfHeight()
	{
		return tubesRadius;
	}
}
