/*
 * Places support locations along a track segment and holds them in a shared list until they are
 * finalized. instantiateSupports empties the list, then picks a layout by segment type: elevator,
 * turntable and seesaw segments get fixed layouts, and any other segment gets evenly spaced
 * supports. Each layout instantiates the configuration's location prefab, sets its segment, t,
 * side offset and sometimes a fixed height, calls rebuild and adds it to the list.
 * afterSupportInstantiation must follow for the same segment: it registers the collected bounding
 * volumes unless the segment is a preview, then clears the list.
 */
using UnityEngine;
using Unity;
using System.Collections.Generic;

public class SupportInstantiator : ScriptableObject
{
    /// <summary>
    /// At each position along the segment, one support location is created per entry, with the
    /// entry as its sideways offset; the default single 0 gives one centered support.
    /// </summary>
    public float[] sideOffsets = { 0 };

    //Hack: Side Support
    public bool multipleSupportsPerSegment = false;

    /// <summary>
    /// Target spacing in the segment's length units, read only when multipleSupportsPerSegment is
    /// set and the segment allows several supports.
    /// </summary>
    [OnlyVisibleIfAttribute("multipleSupportsPerSegment", true)]
    public float distanceBetweenSupports = 0;
    /// <summary>
    /// Written by the layout routines and emptied by afterSupportInstantiation; a new
    /// instantiateSupports call also empties it, so locations from an unfinished earlier call are
    /// never registered.
    /// </summary>
    protected List<SupportLocation> supportLocations = new List<SupportLocation>();

    public virtual void instantiateSupports(MeshGenerator meshGenerator, TrackSegment4 trackSegment, GameObject putMeshOnGO, SupportConfiguration supportConfiguration)
    {
        supportLocations.Clear();
       
     // Each special layout returns early, so no evenly spaced supports are added on top of it.
     if(trackSegment is ElevatorStraight)
        {
            instantiateElevatorSupports(meshGenerator, trackSegment as ElevatorStraight, putMeshOnGO, supportConfiguration);
            return;
        }
        else if(trackSegment is Turntable)
        {
            instantiateTurntableSupports(meshGenerator, trackSegment as Turntable, putMeshOnGO, supportConfiguration);
            return;
        }
        else if(trackSegment is Seesaw)
        {
            instantiateSeesawSupports(meshGenerator, trackSegment as Seesaw, putMeshOnGO, supportConfiguration);
            return;
        }

        instantiateTrackSupports(meshGenerator, trackSegment, putMeshOnGO, supportConfiguration);
    }

    public virtual void afterSupportInstantiation(TrackSegment4 trackSegment)
    {
        // Preview segments skip registration, but the list is still cleared so the next segment
        // starts empty.
        if (!trackSegment.isPreview)
        {
            foreach (SupportLocation supportLocation in supportLocations)
            {
                supportLocation.registerBoundingVolumes();
            }
        }
        supportLocations.Clear();
    }

    private void instantiateTrackSupports(MeshGenerator meshGenerator, TrackSegment4 trackSegment, GameObject putMeshOnGO, SupportConfiguration supportConfiguration)
    {
        int supportCount = 1;

        if (multipleSupportsPerSegment && trackSegment.allowMultipleSupports())
        {
            // The rounded ratio of length to spacing, never below one. For example, length 10 and
            // spacing 3 give 3.33, which rounds to 3 supports.
            supportCount = Mathf.Max(supportCount, Mathf.RoundToInt(trackSegment.getLength() / distanceBetweenSupports));
        }

        float supportLength = trackSegment.getLength() / supportCount;
        // Starting at one full span puts each support at the far end of its span. With length 10
        // and 3 supports the distances are 3.33, 6.67 and 10, and a single support lands at the
        // segment's end.
        float remainingLength = supportLength;
       
        for (int i = 0; i < supportCount; i++)
        {
            float t = trackSegment.getTForDistance(remainingLength);

            remainingLength += supportLength;

            // Without a configuration no locations are created, although t is still computed for
            // each position.
            if (supportConfiguration != null)
            {
                for (int j = 0; j < sideOffsets.Length; j++)
                {                    
                    SupportLocation supportLocation = Instantiate(supportConfiguration.supportLocationGO);
                    supportLocation.supportConfiguration = supportConfiguration;
                    supportLocation.trackSegment = trackSegment;
                    supportLocation.t = t;
                    supportLocation.sideOffset = sideOffsets[j];       
                    // rebuild runs before the location is added, so the list also holds locations
                    // whose rebuild found no ground or too little height.
                    supportLocation.rebuild();        
                    supportLocations.Add(supportLocation);
                }
            }
        }
    }

    private void instantiateTurntableSupports(MeshGenerator meshGenerator, Turntable turntable, GameObject putMeshOnGO, SupportConfiguration supportConfiguration)
    {
        SupportLocation supportLocation = Instantiate(supportConfiguration.supportLocationGO);
        supportLocation.supportConfiguration = supportConfiguration;
        supportLocation.trackSegment = turntable;
        supportLocation.t = 0.5f;
        supportLocation.sideOffset = 0;

        supportLocation.rebuild();

        supportLocations.Add(supportLocation);
    }

    private void instantiateSeesawSupports(MeshGenerator meshGenerator, Seesaw seesaw, GameObject putMeshOnGO, SupportConfiguration supportConfiguration)
    {
        //Lower Supports
        int supportCount = Mathf.FloorToInt(seesaw.getLength() / 2);

        // The count is half the length rounded down, and the lower supports sit one unit apart
        // starting half a unit in: a length of 5 gives 2 supports at distances 0.5 and 1.5.
        for (int i = 0; i < supportCount; i++)
        {
            SupportLocation supportLocation = Instantiate(supportConfiguration.supportLocationGO);
            supportLocation.supportConfiguration = supportConfiguration;
            supportLocation.trackSegment = seesaw;
            supportLocation.t = seesaw.getTForDistance(0.5f + i);            

            supportLocation.rebuild();

            supportLocations.Add(supportLocation);
        }

        //Upper supports
        float toOffset = 0.51736f;
        // The two upper supports stand at the seesaw's middle on mirrored sides, held at the
        // endpoint height plus the seesaw prefab's extra cross beam length times its multiplier.
        float fromHeight = seesaw.getEndpoint().y;

        fromHeight += ScriptableSingleton<AssetManager>.Instance.trackSeesawGO.additionalCrossBeamLength
            * ScriptableSingleton<AssetManager>.Instance.trackSeesawGO.additionalCrossBeamMultiplier;

        SupportLocation supportLocationLeft = Instantiate(supportConfiguration.supportLocationGO);
        supportLocationLeft.supportConfiguration = supportConfiguration;
        supportLocationLeft.trackSegment = seesaw;
        supportLocationLeft.t = 0.5f;
        supportLocationLeft.sideOffset = toOffset;
        supportLocationLeft.fixedHeight = fromHeight;

        supportLocationLeft.rebuild();

        supportLocations.Add(supportLocationLeft);

        SupportLocation supportLocationRight = Instantiate(supportConfiguration.supportLocationGO);
        supportLocationRight.supportConfiguration = supportConfiguration;
        supportLocationRight.trackSegment = seesaw;
        supportLocationRight.t = 0.5f;
        supportLocationRight.sideOffset = -toOffset;
        supportLocationRight.fixedHeight = fromHeight;

        supportLocationRight.rebuild();

        supportLocations.Add(supportLocationRight);
    }

    private void instantiateElevatorSupports(MeshGenerator meshGenerator, ElevatorStraight elevatorStraight, GameObject putMeshOnGO, SupportConfiguration supportConfiguration)
    {
        // initBaseValues runs first because baseStartpoint is read on the next line.
        elevatorStraight.initBaseValues();

        // All four elevator supports share the lower of the base start height and the endpoint
        // height.
        float fromHeight = Mathf.Min(elevatorStraight.baseStartpoint.y,
            elevatorStraight.getEndpoint().y);

        // There are two supports at each end (t 0 and t 1), half a unit to either side, and they
        // differ only in t and side offset.
        SupportLocation supportLocationStart1 = Instantiate(supportConfiguration.supportLocationGO);
        supportLocationStart1.supportConfiguration = supportConfiguration;
        supportLocationStart1.trackSegment = elevatorStraight;
        supportLocationStart1.t = 0;
        supportLocationStart1.sideOffset = 0.5f;
        supportLocationStart1.fixedHeight = fromHeight;

        supportLocationStart1.rebuild();

        supportLocations.Add(supportLocationStart1);

        SupportLocation supportLocationStart2 = Instantiate(supportConfiguration.supportLocationGO);
        supportLocationStart2.supportConfiguration = supportConfiguration;
        supportLocationStart2.trackSegment = elevatorStraight;
        supportLocationStart2.t = 0;
        supportLocationStart2.sideOffset = -0.5f;
        supportLocationStart2.fixedHeight = fromHeight;

        supportLocationStart2.rebuild();

        supportLocations.Add(supportLocationStart2);

        SupportLocation supportLocationEnd1 = Instantiate(supportConfiguration.supportLocationGO);
        supportLocationEnd1.supportConfiguration = supportConfiguration;
        supportLocationEnd1.trackSegment = elevatorStraight;
        supportLocationEnd1.t = 1;
        supportLocationEnd1.sideOffset = 0.5f;
        supportLocationEnd1.fixedHeight = fromHeight;

        supportLocationEnd1.rebuild();

        supportLocations.Add(supportLocationEnd1);

        SupportLocation supportLocationEnd2 = Instantiate(supportConfiguration.supportLocationGO);
        supportLocationEnd2.supportConfiguration = supportConfiguration;
        supportLocationEnd2.trackSegment = elevatorStraight;
        supportLocationEnd2.t = 1;
        supportLocationEnd2.sideOffset = -0.5f;
        supportLocationEnd2.fixedHeight = fromHeight;

        supportLocationEnd2.rebuild();

        supportLocations.Add(supportLocationEnd2);
    }
}
