/*
 * Builds two vertical tube pillars under a track-aligned support, one from each marker transform
 * down to the terrain. The support is first rotated with forward along the tangent and up along
 * the flipped normal, which places the markers before their world positions are read. If either
 * marker is off the map or less than 0.25 above the ground, the whole support GameObject is
 * destroyed. Finally all child bounding volumes are collected.
 */
using System.Collections.Generic;
using UnityEngine;

public class SupportSteelFourD : SupportTrackedRide
{
    public GameObject supportMiddleGO;

    public Transform leftMarker;
    public Transform rightMarker;

    protected override bool build()
    {
        transform.position = origin;
        // Must precede addBeam, because the marker positions depend on this rotation.
        transform.rotation = Unity.Mathematics.quaternion.LookRotation(tangent, -normal);

        var forward = tangent;
        forward.y = 0;
        supportTopGO.transform.forward = forward;

        addBeam(leftMarker);
        addBeam(rightMarker);

        // Picks up the boxes added by addBeam, along with any volumes already present on child
        // prefabs.
        boundingVolumes.AddRange(GetComponentsInChildren<BoundingVolume>());

        return true;
    }

    private void addBeam(Transform startPositionMarker)
    {
        // Skips work once the GameObject is already destroyed.
        if (!gameObject)
            return;

        LandPatch terrain = GameController.Instance.park.getTerrain(startPositionMarker.position);
        if (terrain == null)
        {
            // Avoid building when out of map, as this would result in endless large terrain bounds
            Destroy(gameObject);
            return;
        }

        Vector3 bottom = terrain.getPoint(startPositionMarker.position);
        if (startPositionMarker.position.y - bottom.y < 0.25)
        {
            // Avoid building when it is too short
            Destroy(gameObject);
            return;
        }

        // Radius 0.07906 with 12 sides; the bounds width 0.15812 at 670 is twice this radius.
        TubeExtruder extruder = new TubeExtruder(0.07906f, 12);
        extruder.faceSmoothing = true;
        extruder.setUV(15, 15);
        extruder.extrude(startPositionMarker.position, Vector3.down, Vector3.forward);
        extruder.extrude(bottom, Vector3.down, Vector3.forward);

        var instance = new GameObject("PillarInstance");
        instance.transform.parent = this.instance.transform;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;

        Mesh mesh = extruder.getMesh(instance.transform.worldToLocalMatrix);

        instance.gameObject.AddComponent<MeshRenderer>().sharedMaterial = material;
        instance.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        generatedMeshes.Add(mesh);

        var boundingbox = instance.AddComponent<BoundingBox>();
        boundingbox.setSerializedMonoBehaviour(trackSegment);
        boundingbox.setManuallyPositioned();
        boundingbox.layers = BoundingVolume.Layers.Support;
        boundingbox.setBounds(getBounds(startPositionMarker.position, bottom, 0.15812f));
        boundingbox.setPosition(startPositionMarker.position, Quaternion.identity);

        // Parented to the marker so it takes the marker's pose, lowered by the pillar height in
        // that local frame, then reparented to the pillar. Unity's parent setter keeps the world
        // pose during that last step.
        GameObject supportBaseInstance = Instantiate(supportBaseGO);
        supportBaseInstance.transform.parent = startPositionMarker.transform;
        supportBaseInstance.transform.localPosition = Vector3.zero;
        supportBaseInstance.transform.Translate(0, -(startPositionMarker.position.y - bottom.y), 0);
        supportBaseInstance.transform.localRotation = Quaternion.identity;
        supportBaseInstance.transform.parent = instance.transform;
    }
}
