/*
 * Tracked-ride type tagged as a coaster, with a coroutine that asks its track to find head
 * choppers again every three minutes for as long as it runs.
 */
using System.Collections;
using System.Collections.Generic;

public class Coaster : TrackedRide
{
    protected override void Reset()
    {
        base.Reset();
        this.categoryTag = "Attractions/Tracked Rides/Coaster";
    }
    
    public override void eventStart()
    {
        base.eventStart();
    }
    
    public IEnumerator recalculateHeadChoppers()
    {
        while (true) {
            if (track != null) {
                track.triggerFindHeadChoppers();
            }
            
            yield return new UnityEngine.WaitForSeconds(60f * 3);
        }
    }
}
