/*
 * Stacks one prefab per whole height level under the centre of grid cell (x, z), from just below y
 * down to the terrain's lowest height, cycling through supportGOs by level. With hasCollision set,
 * each piece gets a one-unit Buildvolume box. The instance container is replaced on each
 * recreation, and hideUnhide does nothing, so the tower never hides.
 */
using System;
using UnityEngine;

public class SupportSteelTower : Support
{
    protected GameObject instance;
    public GameObject[] supportGOs;

    [NonSerialized]
    public int x;
    [NonSerialized]
    public float y;
    [NonSerialized] 
    public int z;
    [NonSerialized] 
    public bool hasCollision = true;

    protected override void createInstanceObject()
    {
        if (instance != null)
        {
            Destroy(instance);
        }

        instance = new GameObject("Instance");
        instance.transform.parent = transform;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
    }

    protected override bool build()
    {
        base.build();

        // Adding 0.5 centres the source on the grid cell.
        Vector3 source = new Vector3(this.x + 0.5f, this.y, this.z + 0.5f);
        LandPatch terrain = GameController.Instance.park.getTerrain(source);
        if (terrain == null)
            return false;

        // Destroy supports which would end up in the terrain
        float lowestHeight = terrain.getLowestHeight();
        // For example, y = 5.3 rounds to 5, giving endHeight 4; with a lowest height of 2, pieces
        // go at 4, 3 and 2. An end below the ground destroys the whole tower.
        int endHeight = Mathf.RoundToInt(source.y) - 1;
        if (endHeight < lowestHeight)
        {
            Destroy(gameObject);
            return false;
        }

        for (int i = endHeight; i >= lowestHeight; i--)
        {
            // Prefabs alternate by level; with two prefabs, even levels use the first.
            GameObject supportInstance = Instantiate(supportGOs[i % supportGOs.Length]);

            source.y = i;
            supportInstance.transform.position = source;
            supportInstance.transform.parent = instance.transform;
            supportInstance.transform.localRotation = Quaternion.identity;

            if (hasCollision)
            {
                BoundingBox bbox = supportInstance.AddComponent<BoundingBox>();
                bbox.setSerializedMonoBehaviour(serializedMonoBehaviour);
                bbox.layers = BoundingVolume.Layers.Buildvolume;
                // A unit cube whose centre is half a unit up, so it covers the piece from its base
                // to one level above.
                bbox.setBounds(new Bounds(Vector3.up / 2, Vector3.one));
                bbox.setManuallyPositioned();
                bbox.setPosition(source, supportInstance.transform.rotation);
                boundingVolumes.Add(bbox);
            }
        }

        return true;
    }
    protected override void hideUnhide(bool collisionsChanged) { }
}
