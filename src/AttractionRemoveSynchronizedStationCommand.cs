/*
 * Looks up both attractions by ID, checks that both station indices are within each attraction's
 * station controllers, then calls removeSynchronizedStation on the first station with the other
 * station as argument. A missing attraction logs a warning; a bad index returns without a message.
 */
using UnityEngine;

/// <summary>
/// Unlinks a station of one attraction from a station of another; the counterpart of
/// AttractionAddSynchronizedStationCommand.
/// </summary>
public class AttractionRemoveSynchronizedStationCommand : OrderedCommand
{
    /// <summary>
    /// IDs and indices stand in for references because these serialized fields are what travels
    /// with the command.
    /// </summary>
    [SerializeField] private uint attractionID;
    [SerializeField] private int stationIndex;
    [SerializeField] private uint synchronizedAttractionID;
    [SerializeField] private int synchronizedStationIndex;

    public AttractionRemoveSynchronizedStationCommand()
    {
    }

    public AttractionRemoveSynchronizedStationCommand(Attraction attraction, int stationIndex,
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
        var synchronizedAttraction = GameController.Instance.getSerializedObject<Attraction>(synchronizedAttractionID);
        if (attraction == null || synchronizedAttraction == null)
        {
            Debug.LogWarning("Could not find object by id: " + attractionID + " or " + synchronizedAttractionID);
            return;
        }

        var stationControllers = attraction.getStationControllers();
        var synchronizedStationControllers = synchronizedAttraction.getStationControllers();
        // Guards the list access: with two stations (indices 0 and 1), a stationIndex of 2 returns
        // here and changes nothing.
        if (stationIndex < 0 || stationIndex >= stationControllers.Count
            || synchronizedStationIndex < 0 || synchronizedStationIndex >= synchronizedStationControllers.Count)
        {
            return;
        }

        stationControllers[stationIndex].removeSynchronizedStation(synchronizedStationControllers[synchronizedStationIndex]);
    }
}
