/*
 * Loops a preview of the FlatRide on this object. Awake flags the ride and starts it, and each
 * Update runs its fixed update, tick and update in turn, with isPreview off only around
 * eventUpdate. A new ride starts once shouldLetGuestsOut returns true.
 */
using UnityEngine;

public class TestFlatRideAnimator : MonoBehaviour
{
    private FlatRide flatRide;
    void Awake()
    {
        flatRide = GetComponent<FlatRide>();
        flatRide.isPreview = true;
        flatRide.dontSerialize = true;
        flatRide.onStartRide();
    }

    void Start()
    {
        flatRide.eventStart();
    }
    
    void Update()
    {
        flatRide.eventFixedUpdate();
        flatRide.tick(null);
        flatRide.isPreview = false;
        flatRide.eventUpdate();
        flatRide.isPreview = true;
        if (flatRide.shouldLetGuestsOut(null))
        {
            flatRide.onStartRide();
        }
    }
}
