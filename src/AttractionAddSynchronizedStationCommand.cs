/*
 * Links a station of one attraction to a station of another as synchronized stations, sending each
 * attraction as an object ID plus a station index. On run, both attractions are looked up again
 * and each index is checked against that attraction's station controllers. A missing attraction is
 * logged, and an out-of-range index is dropped silently.
 */
using System;
using UnityEngine;

public class AttractionAddSynchronizedStationCommand : OrderedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private int stationIndex;
    [SerializeField] private uint synchronizedAttractionID;
    [SerializeField] private int synchronizedStationIndex;


    public AttractionAddSynchronizedStationCommand()
    {
    }

    public AttractionAddSynchronizedStationCommand(Attraction attraction, int stationIndex,
        Attraction synchronizedAttraction, int synchronizedStationIndex)
    {
        attractionID = attraction.objectID;
        this.stationIndex = stationIndex;

        synchronizedAttractionID = synchronizedAttraction.objectID;
        this.synchronizedStationIndex = synchronizedStationIndex;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            Debug.LogWarning("Could not find object by id: " + attractionID);
            return;
        }

        var synchronizedAttraction = GameController.Instance.getSerializedObject<Attraction>(synchronizedAttractionID);
        if (synchronizedAttraction == null)
        {
            Debug.LogWarning("Could not find object by id: " + synchronizedAttractionID);
            return;
        }

        var stationControllers = attraction.getStationControllers();
        // For example, with two station controllers, index 2 fails this check and nothing changes;
        // the link is added only when both indices are in range.
        if (stationIndex >= stationControllers.Count)
        {
            return;
        }

        var synchronizedStationControllers = synchronizedAttraction.getStationControllers();
        if (synchronizedStationIndex >= synchronizedStationControllers.Count)
        {
            return;
        }

        // The call is made on the first attraction's station only, with the other station as the
        // argument.
        stationControllers[stationIndex].addSynchronizedStation(synchronizedStationControllers[synchronizedStationIndex]);
    }
}
