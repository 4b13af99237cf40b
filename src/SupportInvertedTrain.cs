/*
 * Builds a two-legged support that hangs from the left and right marker transforms down to the
 * terrain. build turns the object to face the track direction flattened to horizontal, then calls
 * addBeam once per marker. Each beam adds a stretched middle piece, a bounding box and a base
 * model under the shared instance object.
 */
using UnityEngine;

public class SupportInvertedTrain : SupportTrackedRide
{
    public GameObject supportMiddleGO;

    public Transform leftMarker, rightMarker;

    protected override bool build()
    {
        boundingVolumes.AddRange(GetComponentsInChildren<BoundingVolume>());

        transform.position = origin;

        Vector3 direction = tangent;
        direction.y = 0;
        // Zeroing y keeps the support upright on sloped track.
        transform.forward = direction;

        addBeam(leftMarker);
        addBeam(rightMarker);

        return true;
    }

    private void addBeam(Transform startPositionMarker)
    {
        LandPatch landPatch = GameController.Instance.park.getTerrain(startPositionMarker.position);
        // With no terrain under a marker, or less than 0.25 units of height, the whole support is
        // destroyed. Unity's Destroy takes effect later, so the other beam call and the true
        // result still follow.
        if (landPatch == null)
        {
            Destroy(gameObject);
            return;
        }

        Vector3 terrainPosition = landPatch.getPoint(startPositionMarker.position);
        float height = startPositionMarker.position.y - terrainPosition.y;

        if (height < 0.25f)
        {
            Destroy(gameObject);
            return;
        }

        //Middle
        GameObject middleGO = Instantiate(supportMiddleGO);
        middleGO.transform.parent = startPositionMarker;
        middleGO.transform.localPosition = Vector3.zero;
        middleGO.transform.localRotation = Quaternion.identity;
        // Snapping to the marker first and then reparenting keeps the marker's world position and
        // rotation under the instance object.
        middleGO.transform.parent = instance.transform;
        Vector3 scale = transform.localScale;
        // The y scale is the marker's height above the terrain, so the middle piece reaches the
        // ground.
        scale.y = height;
        middleGO.transform.localScale = scale;

        BoundingBox boundingBox = instance.AddComponent<BoundingBox>();
        boundingBox.setSerializedMonoBehaviour(trackSegment);
        boundingBox.setManuallyPositioned();
        boundingBox.layers = BoundingVolume.Layers.Support;
        boundingBox.setBounds(getBounds(startPositionMarker.position, terrainPosition, 0.12f));
        boundingBox.setPosition(startPositionMarker.position, Quaternion.identity);
        boundingVolumes.Add(boundingBox);

        //Support Base
        GameObject supportBase = Instantiate(supportBaseGO);
        supportBase.transform.parent = startPositionMarker;
        supportBase.transform.localPosition = Vector3.zero;
        supportBase.transform.Translate(0, -(startPositionMarker.position.y - terrainPosition.y), 0);
        supportBase.transform.localRotation = Quaternion.identity;
        supportBase.transform.parent = instance.transform;
    }
}
