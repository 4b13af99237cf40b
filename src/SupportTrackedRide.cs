/*
 * Base for supports attached to a tracked ride. It holds the per-support track frame (left,
 * normal, tangent, direction, shape, inverted, t) and the material. Meshes created during build
 * are tracked so they are destroyed when the instance is recreated or the component is destroyed.
 * Instances under a non-preview parent also get a ChunkedMesh set to merge meshes.
 */
using System.Collections.Generic;
using UnityEngine;

public class SupportTrackedRide : SupportPillar
{
    public Material material;

    [System.NonSerialized]
    public Vector3 left;
    [System.NonSerialized]
    public Vector3 normal;
    [System.NonSerialized]
    public Vector3 tangent;
    [System.NonSerialized]
    public Vector3 direction;
    [System.NonSerialized]
    public TrackShape trackShape;
    [System.NonSerialized]
    public int inverted;
    [System.NonSerialized]
    public float t;

    /// <summary>
    /// Both accessors are null when serializedMonoBehaviour is not a TrackSegment4.
    /// </summary>
    protected Track4 track {
        get { return trackSegment?.track; }
    }
    protected TrackSegment4 trackSegment {
        get { return serializedMonoBehaviour as TrackSegment4; }
    }

    protected List<Mesh> generatedMeshes = new List<Mesh>();

    /// <summary>
    /// Runtime Mesh assets are not freed along with their GameObjects, so they are destroyed here.
    /// </summary>
    private void clearGeneratedMeshes()
    {
        foreach (var mesh in generatedMeshes)
            Destroy(mesh);
        generatedMeshes.Clear();
    }

    protected override void createInstanceObject()
    {
        // Runs before the base recreates the instance, so each rebuild releases the previous
        // build's meshes.
        clearGeneratedMeshes();
        base.createInstanceObject();

        var parentSMB = GetComponentInParent<SerializedMonoBehaviour>();
        if (parentSMB != null && !parentSMB.isPreview)
        {
            var chunkedMesh = instance.AddComponent<ChunkedMesh>();
            chunkedMesh.mergeMeshes = true;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        clearGeneratedMeshes();
    }
}
