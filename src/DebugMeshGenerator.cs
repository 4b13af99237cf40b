/*
 * Extrudes a plain box along the segment as both its visual and its collision mesh, and tints lift
 * hill and station segments.
 */
using UnityEngine;

/**
 * Simple debug tile mesh.
 */
public class DebugMeshGenerator : MeshGenerator
{
    private BoxExtruder boxExtruder;

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);
        
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        float w = 0.6f;
        // The box is 0.6 wide and 0.15 high (a quarter of the width); the build volume uses the
        // same size.
        boxExtruder = new BoxExtruder(w, w / 4f);
        buildVolumeMeshExtruder = new BoxExtruder(w, w / 4f);
        
    }

    /// <summary>
    /// Skips base.sampleAt and extrudes at the raw curve point, not a pivot, with the normal
    /// negated.
    /// </summary>
    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        Vector3 center = trackSegment.getPoint(t);
        Vector3 normal = trackSegment.getNormal(t);
        Vector3 tangent = trackSegment.getTangentPoint(t);

        boxExtruder.extrude(center, tangent, -normal);
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);

        // Uses material rather than sharedMaterial, so the colour goes on this renderer's own
        // copy. A segment that is both a lift hill and a station ends up green because the station
        // check runs last.
        if (trackSegment.isLifthill)
        {
            putMeshOnGO.GetComponent<Renderer>().material.color = Color.black;
        }
        if (trackSegment is Station)
        {
            putMeshOnGO.GetComponent<Renderer>().material.color = Color.green;
        }        
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        return boxExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
    {
        return boxExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder()
    {
        return buildVolumeMeshExtruder;
    }

    public override float trackOffsetY()
    {
        return 0f;
    }

    protected override float railHalfHeight()
    {
        return 0;
    }    
}
