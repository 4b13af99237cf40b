/*
 * Builds an A-frame of two tube legs from one apex at origin plus offset. Each leg is splayed
 * along the track direction toward one side and ends where a raycast hits layer 12. It replaces
 * the inherited build entirely and skips the location search, so it sets foundValidLocation itself
 * to keep isVisible from hiding the support. Each leg gets a base, its own tube mesh with a
 * matching bounding mesh, and decorators spaced along the leg.
 */
using System.Linq;
using UnityEngine;

public class SupportSteelABeams : SupportSteel
{
    public Vector3 offset;

    protected override bool build()
    {
        // Each leg is normalized(direction ± 0.5·left), so the two mirror each other across the
        // track.
        var leftSide = (direction + left * 0.5f).normalized;
        var rightSide = (direction - left * 0.5f).normalized;

        var a = origin + offset;
        
        RaycastHit hit;
        Vector3 leftBottom;
        // The mask 1 << 12 limits the ray to layer 12; if either ray misses, nothing is built and
        // false is returned.
        if (Physics.Raycast(new Ray(a, leftSide), out hit, float.PositiveInfinity, 1 << 12))
        {
            leftBottom = hit.point;
        }
        else
        {
            return false;
        }

        Vector3 rightBottom;
        if (Physics.Raycast(new Ray(a, rightSide), out hit, float.PositiveInfinity, 1 << 12))
        {
            rightBottom = hit.point;
        }
        else
        {
            return false;
        }

        transform.position = a;
        // Must be set here because the inherited isVisible returns false while it is unset.
        foundValidLocation = true;

        instantiateSupport(leftSide, a, leftBottom);
        instantiateSupport(rightSide, a, rightBottom);

        if (supportTopGO != null)
        {
            GameObject supportTopInstance = Instantiate(supportTopGO);
            supportTopInstance.transform.parent = instance.transform;
            supportTopInstance.transform.position = a;
            supportTopInstance.transform.up = Vector3.up;
        }

        return true;
    }

    private void instantiateSupport(Vector3 direction, Vector3 top, Vector3 bottom)
    {
        var supportBase = Instantiate(supportBaseGO);
        supportBase.transform.parent = instance.transform;
        supportBase.transform.position = bottom;

        // Flattened apex-to-foot vector, so the base faces outward horizontally.
        var forward = bottom - top;
        forward.y = 0;

        supportBase.transform.forward = forward;
        
        var supportGO = new GameObject("Tube");
        supportGO.transform.parent = instance.transform;
        supportGO.transform.localPosition = Vector3.zero;
        supportGO.transform.localRotation = Quaternion.identity;

        supportGO.AddComponent<MeshRenderer>().sharedMaterial = material;

        Extruder extruder = new TubeExtruder(tubeRadius, tubeVertCount);
        extruder.setUV(15, 15);
        extruder.extrude(top, Vector3.down, Vector3.forward);
        extruder.extrude(bottom, Vector3.down, Vector3.forward);
        // Vertices are moved into instance-local space first, so the bounding mesh and the
        // rendered mesh (built with identity) share coordinates.
        extruder.transform(instance.transform.worldToLocalMatrix);

        var boundingMesh = instance.AddComponent<BoundingMesh>();
        boundingMesh.setSerializedMonoBehaviour(trackSegment);
        boundingMesh.layers = BoundingVolume.Layers.Support;
        boundingMesh.setMesh(extruder.vertices.ToArray(), extruder.indizes.ToArray());
        boundingVolumes.Add(boundingMesh);

        Mesh mesh = extruder.getMesh(Matrix4x4.identity);

        MeshFilter filter = supportGO.AddComponent<MeshFilter>();
        filter.mesh = mesh;
        generatedMeshes.Add(mesh);

        // Decorators start at the foot and step back up the leg, since the leg direction points
        // from the apex down. For example, a leg of 1.5 with spacing 0.4 gets decorators at 0.6
        // and 1.0; 1.4 leaves only 0.1 and stops.
        float distance = (top - bottom).magnitude;
        float i = 0.6f;
        while (distance - i > 0.2f)
        {
            GameObject supportMiddleInstance = Instantiate(supportMiddleGO);
            supportMiddleInstance.transform.parent = instance.transform;
            supportMiddleInstance.transform.position = bottom - direction * i;
            supportMiddleInstance.transform.up = -direction;

            if(middleDecoratorSpacings <= 0)
                break;
            i += middleDecoratorSpacings;
        }
    }
}
