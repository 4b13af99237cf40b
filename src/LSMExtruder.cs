/*
 * Builds LSM geometry along a track segment. Two thin box guides and a profiled connection shape
 * are extruded through sampleAt, using the pivot points of the ride's mesh generator. addToSegment
 * then merges them, together with copies of the fin mesh from lsmFinGO spaced evenly along the
 * segment, into one mesh on a new child object. Each fin copy sits at a track pivot and points
 * along the tangent, with its up axis taken from the normal scaled by getInverted. When lsmFinGO
 * is null, addToSegment creates nothing.
 */
using UnityEngine;

public class LSMExtruder
{
	private const float guideOffsetY = -0.034785f;
	private const float guide1OffsetSide = 0.05f;
	private const float guide2OffsetSide = 0.065f;

	protected BoxExtruder guide1Extruder;
	protected BoxExtruder guide2Extruder;

	protected ShapeExtruder trackConnectionExtruder;

	private GameObject lsmFinGO;

	public LSMExtruder(GameObject lsmFinGO)
	{	
		this.lsmFinGO = lsmFinGO;

		guide1Extruder = new BoxExtruder(0.00641f, 0.00641f);
		guide1Extruder.closeEnds = true;
		guide1Extruder.setUV(0,4);

		guide2Extruder = new BoxExtruder(0.00641f, 0.00641f);
		guide2Extruder.closeEnds = true;
		guide2Extruder.setUV(0,4);

		trackConnectionExtruder = new ShapeExtruder();
		// The six-point profile is symmetric about x = 0 and spans −0.023184 to 0.023184.
		trackConnectionExtruder.setShape(new Vector3[]
		{
			new Vector3(0.018548f,0.04843f),
			new Vector3(0.023184f,0.043794f),
			new Vector3(0.023184f,-0.02f),
			new Vector3(-0.023184f,-0.02f),
			new Vector3(-0.023184f,0.043794f),
			new Vector3(-0.018548f,0.04843f),
		},true);
		trackConnectionExtruder.closeEnds = true;
		trackConnectionExtruder.setUV(15,14);
	}

	public void sampleAt(TrackSegment4 trackSegment,float t)
	{
		Vector3 normalPoint = trackSegment.getNormal(t);
		// Each sample converts the raw curve point into the ride's track pivot before any offsets
		// are applied.
		Vector3 trackMiddlePoint =
			trackSegment.track.TrackedRide.meshGenerator.getTrackPivot(trackSegment.getPoint(t),normalPoint);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		Vector3 binormalPoint = Vector3.Cross(normalPoint, tangentPoint).normalized;
		
		// Both guides lie on the same side along the binormal, at 0.05 and 0.065, and are lifted
		// slightly along the normal.
		guide1Extruder.extrude(trackMiddlePoint+binormalPoint*guide1OffsetSide + normalPoint*0.0002150014f,tangentPoint,normalPoint);
		guide2Extruder.extrude(trackMiddlePoint+binormalPoint*guide2OffsetSide + normalPoint*0.0002150014f,tangentPoint,normalPoint);
		trackConnectionExtruder.extrude(trackMiddlePoint+normalPoint*0.035f,tangentPoint,normalPoint);
	}

	public void end()
	{
		guide1Extruder.end();
		guide2Extruder.end();
		trackConnectionExtruder.end();
	}

	public void addToSegment(TrackSegment4 trackSegment,GameObject putMeshOnGO)
	{
		if(lsmFinGO==null)
			return;

		GameObject lsmGO=new GameObject("LSM");
		lsmGO.transform.parent = putMeshOnGO.transform;
		lsmGO.transform.localPosition = Vector3.zero;
		lsmGO.transform.localRotation = Quaternion.identity;		
		lsmGO.AddComponent<MeshRenderer>().sharedMaterial = AssetManager.Instance.diffuseMaterial;							
		MeshFilter lsmMeshFilter=lsmGO.AddComponent<MeshFilter>();
		// The extruded parts are baked into the local space of lsmGO, whose local transform was
		// just zeroed under putMeshOnGO.
		Mesh lsmMesh = MeshCombiner.start().
			add(trackConnectionExtruder).
			add(guide1Extruder).
			add(guide2Extruder).
			end(lsmGO.transform.worldToLocalMatrix);


		float intervalLength = 0.25f;
		MeshGenerator meshGenerator = trackSegment.track.TrackedRide.meshGenerator;

		// For example, a length of 1.1 gives round(4.4) = 4 fins. With 0 fins the loop below never
		// runs, and only the extruded mesh is combined.
		int lsmInstances=Mathf.RoundToInt(trackSegment.getLength(0)/intervalLength);
		int instanceIndex = 0;
		// Slot 0 holds the extruded mesh, and slots 1 to lsmInstances hold the fins.
		CombineInstance[] combineInstances=new CombineInstance[lsmInstances+1];
		combineInstances[0].mesh = lsmMesh;
		combineInstances[0].transform = Matrix4x4.identity;
		instanceIndex++;

		Mesh lsmFinMesh = lsmFinGO.GetComponent<MeshFilter>().sharedMesh;
		float interval = trackSegment.getLength(0) / lsmInstances;
		// Starting at half an interval centres each fin in its span. With length 1.1, the interval
		// is 0.275, so fins sit at 0.1375, 0.4125 and so on.
		float accumDist = interval / 2;
		for (int i = 0; i < lsmInstances; i++)
		{
            float t = trackSegment.getTForDistance(accumDist);
			accumDist += interval;
			Vector3 normalPoint = trackSegment.getNormal(t);
			Vector3 trackMiddlePoint = meshGenerator.getTrackPivot(trackSegment.getPoint(t), normalPoint);
			Vector3 tangentPoint = trackSegment.getTangentPoint(t);
			Vector3 pos = trackMiddlePoint;
			combineInstances[instanceIndex].mesh= lsmFinMesh;				
			// The fin's world pose is built first and then moved into the local space of lsmGO,
			// matching the extruded mesh.
			combineInstances[instanceIndex].transform = lsmGO.transform.worldToLocalMatrix*Matrix4x4.TRS(pos,Quaternion.LookRotation(tangentPoint,-normalPoint*meshGenerator.getInverted()),Vector3.one);
			instanceIndex++;
		}

		Mesh combinedMesh = new Mesh();
		combinedMesh.name = "LSMExtruderMesh";
		combinedMesh.CombineMeshes(combineInstances);
		lsmMeshFilter.sharedMesh = combinedMesh;
		// The temporary extruded mesh is destroyed once CombineMeshes has copied it into
		// combinedMesh.
		Object.Destroy(lsmMesh);
	}
}
