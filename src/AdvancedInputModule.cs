/*
 * Finds the GameObject under a pointer by reading the current raycast result from the pointer
 * event data stored for that pointer.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AdvancedInputModule : StandaloneInputModule 
{
    public GameObject GameObjectUnderPointer(int pointerId)
    {
        var lastPointerEventData = base.GetLastPointerEventData(pointerId);
        if (lastPointerEventData != null)
        {
            return lastPointerEventData.pointerCurrentRaycast.gameObject;
        }
        return null;
    }

    public GameObject GameObjectUnderPointer()
    {
        // StandaloneInputModule uses -1 as the id of the left mouse button pointer.
        return GameObjectUnderPointer(-1);
    }
}
