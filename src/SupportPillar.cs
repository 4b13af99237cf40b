/*
 * Base for vertical supports that reach from a top point at the pivot down to a bottom point.
 * build adds a collider box, then the optional base and top models. The boxes are added as
 * components of a fresh per-build instance object.
 */
using UnityEngine;

public class SupportPillar : Support
{
    public float colliderWidth = 0.1f;

    public enum TrackShape
    {
        STRAIGHT,
        CURVE_LEFT,
        CURVE_RIGHT
    }

    [System.NonSerialized] public Vector3 origin;    

    protected GameObject instance;

    protected Bounds getBounds(Vector3 top, Vector3 bottom, float width)
    {
        float height = top.y - bottom.y;

        Bounds bounds = new Bounds();
        // The box hangs below the pivot and then extends 0.05 further down: top 10 and bottom 4
        // give a y range from -6.05 to 0, relative to the top.
        bounds.center = -Vector3.up * height / 2;
        bounds.size = new Vector3(width, height, width);

        Vector3 min = bounds.min;
        min.y -= 0.05f;
        bounds.min = min;

        return bounds;
    }

    protected BoundingBox addBoundingBox(Vector3 top, float width)
    {
        // This overload reads the inherited bottom field, so bottom must be set before it is
        // called.
        return addBoundingBox(top, getBounds(top, bottom, width));
    }

    protected BoundingBox addBoundingBox(Vector3 top, Bounds bounds)
    {
        BoundingBox boundingBox = instance.AddComponent<BoundingBox>();
        boundingBox.setSerializedMonoBehaviour(serializedMonoBehaviour);
        boundingBox.setManuallyPositioned();
        boundingBox.layers = BoundingVolume.Layers.Support;
        boundingBox.setBounds(bounds);
        boundingBox.setPosition(top, Quaternion.identity);
        boundingVolumes.Add(boundingBox);

        return boundingBox;
    }

    protected override void createInstanceObject()
    {
        if (instance != null)
        {
            Destroy(instance);
            // Destroy is deferred, so detaching keeps the old object out of this transform's
            // children for the rest of the frame.
            instance.transform.parent = null;
        }

        instance = new GameObject("Instance");
        instance.transform.parent = transform;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
    }

    protected override bool build()
    {
        base.build();
        
        //collider
        addBoundingBox(transform.position, colliderWidth);

        //Support Base
        if (supportBaseGO != null)
        {
            GameObject supportBase = Instantiate(supportBaseGO);
            supportBase.transform.parent = transform;
            supportBase.transform.localPosition = Vector3.zero;
            // The base drops by the pivot's height above bottom and is then turned upright.
            supportBase.transform.Translate(0, -(transform.position.y - bottom.y), 0);
            supportBase.transform.up = Vector3.up;
        }

        //Support Top
        if (supportTopGO != null)
        {
            GameObject supportTop = Instantiate(supportTopGO);
            supportTop.transform.parent = transform;
            supportTop.transform.localPosition = Vector3.zero;
            supportTop.transform.localRotation = Quaternion.identity;
        }

        return true;
    }
}
