/*
 * Builds a rectangular-section A-frame. A horizontal crossbeam spans the track width at origin,
 * and a leg runs from each beam end along a splayed direction to where a raycast hits layer 12.
 * All three box segments go into one extruder, giving a single rendered mesh and a single bounding
 * mesh, plus a base at each foot and an optional top piece.
 */
using System.Linq;
using UnityEngine;

public class SupportSteelRectangularABeams : SupportTrackedRide
{
    public float width;
    public float height;
    
    protected override bool build()
    {
        // Leg tops sit half the ride's track width to either side of the origin.
        Vector3 leftPosition = origin + left * track.TrackedRide.meshGenerator.trackWidth / 2;
        Vector3 rightPosition = origin - left * track.TrackedRide.meshGenerator.trackWidth / 2;
        
        var leftSide = (direction + left * 0.5f).normalized;
        var rightSide = (direction - left * 0.5f).normalized;

        RaycastHit hit;
        Vector3 leftBottom;
        // If either ray misses, the support is not built.
        if (Physics.Raycast(new Ray(leftPosition, leftSide), out hit, float.PositiveInfinity, 1 << 12))
        {
            leftBottom = hit.point;
        }
        else
        {
            return false;
        }

        Vector3 rightBottom;
        if (Physics.Raycast(new Ray(rightPosition, rightSide), out hit, float.PositiveInfinity, 1 << 12))
        {
            rightBottom = hit.point;
        }
        else
        {
            return false;
        }

        transform.position = origin;

        {
            var supportBase = Instantiate(supportBaseGO);
            supportBase.transform.parent = instance.transform;
            supportBase.transform.position = leftBottom;

            // Each base faces horizontally away from the origin.
            var forward = leftBottom - origin;
            forward.y = 0;

            supportBase.transform.forward = forward;
        }

        {
            var supportBase = Instantiate(supportBaseGO);
            supportBase.transform.parent = instance.transform;
            supportBase.transform.position = rightBottom;

            var forward = rightBottom - origin;
            forward.y = 0;

            supportBase.transform.forward = forward;
        }

        instance.AddComponent<MeshRenderer>().sharedMaterial = material;

        BoxExtruder extruder = new BoxExtruder(width, height);
        extruder.setUV(15, 15);
        
        // The crossbeam runs along left and is extended half the beam width past each leg top. For
        // example, trackWidth 1 and width 0.2 span −0.6 to 0.6 along a unit left vector. Only this
        // segment gets closed ends, because the flag is switched off before the legs.
        extruder.closeEnds = true;
        extruder.extrude(rightPosition - left * width/2, left, normal);
        extruder.extrude(leftPosition + left * width/2, left, normal);
        extruder.end();
        
        extruder.closeEnds = false;
        extruder.extrude(leftPosition, Vector3.down, Vector3.forward);
        extruder.extrude(leftBottom, Vector3.down, Vector3.forward);
        extruder.end();

        extruder.extrude(rightPosition, Vector3.down, Vector3.forward);
        extruder.extrude(rightBottom, Vector3.down, Vector3.forward);
        
        // Moved into instance-local space so the bounding mesh and the identity-built rendered
        // mesh share coordinates.
        extruder.transform(instance.transform.worldToLocalMatrix);

        var boundingMesh = instance.AddComponent<BoundingMesh>();
        boundingMesh.setSerializedMonoBehaviour(trackSegment);
        boundingMesh.layers = BoundingVolume.Layers.Support;
        boundingMesh.setMesh(extruder.vertices.ToArray(), extruder.indizes.ToArray());
        boundingVolumes.Add(boundingMesh);

        Mesh mesh = extruder.getMesh(Matrix4x4.identity);
        instance.AddComponent<MeshFilter>().mesh = mesh;
        generatedMeshes.Add(mesh);

        if (supportTopGO != null)
        {
            GameObject supportTopInstance = Instantiate(supportTopGO);
            supportTopInstance.transform.parent = instance.transform;
            supportTopInstance.transform.position = origin;
            supportTopInstance.transform.up = Vector3.up;
        }


        return true;
    }
}
