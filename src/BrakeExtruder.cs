/*
 * Builds two parallel box-shaped brake rails along a track piece and attaches them to the scene
 * under a pivot object. Callers feed cross-sections through sampleAt, then call end and then
 * addToSegment. addToSegment bakes each rail into a mesh in the local space of its own child
 * object and registers both meshes with the segment. It then hands the two child objects to a
 * FrictionBrakeAnimator. The pivot position and rotation captured in the constructor become the
 * parent object's world transform, so the rail meshes end up expressed relative to that pivot.
 */
using UnityEngine;

public class BrakeExtruder
{
	/// <summary>
	/// Each rail's centre sits this far to one side of the sampled middle point, so the two rails
	/// are 0.07 apart.
	/// </summary>
	private const float brakeOffset=0.035f;

	protected BoxExtruder leftBrakeExtruder;
	protected BoxExtruder rightBrakeExtruder;

	private Vector3 pivotPosition;
	private Quaternion pivotRotation;

	public BrakeExtruder(Vector3 pivotPosition, Vector3 pivotTangent,Vector3 pivotNormal, float width, float height)
	{
		this.pivotPosition=pivotPosition;
		// The forward axis follows the tangent, and the up axis is the opposite of the track
		// normal.
		pivotRotation=Quaternion.LookRotation(pivotTangent,-pivotNormal);

		leftBrakeExtruder=new BoxExtruder(width,height);
		leftBrakeExtruder.closeEnds=true;
		leftBrakeExtruder.setUV(0,2);

		rightBrakeExtruder=new BoxExtruder(width,height);
		rightBrakeExtruder.closeEnds=true;
		rightBrakeExtruder.setUV(0,2);
	}

	public void sampleAt(Vector3 middlePoint, Vector3 tangent, Vector3 normal)
	{
		// The binormal is normal × tangent. The left rail is placed by subtracting it and the
		// right rail by adding it.
		Vector3 binormal=Vector3.Cross(normal,tangent).normalized;
		leftBrakeExtruder.extrude(middlePoint-binormal*brakeOffset,tangent,normal);
		rightBrakeExtruder.extrude(middlePoint+binormal*brakeOffset,tangent,normal);
	}

	public void end()
	{
		leftBrakeExtruder.end();
		rightBrakeExtruder.end();
	}

	public void addToSegment(TrackSegment4 trackSegment,GameObject putMeshOnGO)
	{
		GameObject brakesGO=new GameObject("Brakes");
		brakesGO.transform.parent=putMeshOnGO.transform;
		brakesGO.transform.position=pivotPosition;
		brakesGO.transform.rotation=pivotRotation;
		FrictionBrakeAnimator frictionBrakeAnimator=brakesGO.AddComponent<FrictionBrakeAnimator>();

		GameObject leftBrakeGO=new GameObject("LeftBrake");
		leftBrakeGO.transform.parent=brakesGO.transform;
		leftBrakeGO.transform.localPosition=Vector3.zero;
		leftBrakeGO.transform.localRotation=Quaternion.identity;							
		leftBrakeGO.AddComponent<MeshRenderer>().sharedMaterial=AssetManager.Instance.diffuseMaterial;
		MeshFilter leftBrakeMeshFilter=leftBrakeGO.AddComponent<MeshFilter>();
		// The mesh is baked only after the object is parented and its local transform zeroed, so
		// worldToLocalMatrix matches the pivot transform of brakesGO.
		Mesh leftBrakeMesh=leftBrakeExtruder.getMesh(leftBrakeGO.transform.worldToLocalMatrix);
		trackSegment.addGeneratedMesh(leftBrakeMesh);
		leftBrakeMeshFilter.mesh=leftBrakeMesh;

		GameObject rightBrakeGO=new GameObject("RightBrake");
		rightBrakeGO.AddComponent<MeshRenderer>().sharedMaterial=AssetManager.Instance.diffuseMaterial;
		rightBrakeGO.transform.parent=brakesGO.transform;
		rightBrakeGO.transform.localPosition=Vector3.zero;
		rightBrakeGO.transform.localRotation=Quaternion.identity;			
		MeshFilter rightBrakeMeshFilter=rightBrakeGO.AddComponent<MeshFilter>();
		Mesh rightBrakeMesh=rightBrakeExtruder.getMesh(rightBrakeGO.transform.worldToLocalMatrix);
		trackSegment.addGeneratedMesh(rightBrakeMesh);
		rightBrakeMeshFilter.mesh=rightBrakeMesh;

		// The animator receives the segment and both rail objects only after their meshes are
		// assigned.
		frictionBrakeAnimator.setBrakeGameObjects(trackSegment,leftBrakeGO,rightBrakeGO);
	}
}
