/*
 * Changes a boat ride's station length. The command carries the ride's object ID and the new
 * length. run resolves the ride, drops the change if the ride is gone or canChangeStationLengthTo
 * rejects the length, and then updates the visual and actual lengths according to the game mode.
 */
using System;
using UnityEngine;

[Serializable]
public class AttractionChangeBoatRideLengthCommand : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private int length;

    public override bool triggerOnSend()
    {
        return true;
    }

    public override uint getContextId()
    {
        return attractionID;
    }

    public override float getTimeout()
    {
        return 0.1f;
    }

    public AttractionChangeBoatRideLengthCommand()
    {
    }

    public AttractionChangeBoatRideLengthCommand(BoatRide boatRide, int length)
    {
        attractionID = boatRide.objectID;
        this.length = length;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<BoatRide>(attractionID);
        if (attraction == null)
        {
            Debug.LogWarning("Dropped change boat ride length. Could not find attraction by id: " + attractionID);
            return;
        }

        if (!attraction.canChangeStationLengthTo(length))
        {
            Debug.LogWarning("Dropped change boat ride length. Cannot change length to: " + length +
                             " on attraction " + attraction.getCustomizedName());
            return;
        }

        // clampedLength is the requested length unchanged; the canChangeStationLengthTo check
        // above is the only limit applied.
        var clampedLength = length;
        
        // Offline, both lengths are set at once. Online, only the run flagged isCalledFromSync
        // changes the actual length, and any other run moves only the visual length.
        if (CommandController.Instance.isInMultiplayerMode())
        {
            if (isCalledFromSync)
            {
                attraction.setStationLength(clampedLength);
            }
            else
            {
                attraction.setVisualStationLength(clampedLength);
            }
        }
        else
        {
            attraction.setVisualStationLength(clampedLength);
            attraction.setStationLength(clampedLength);
        }
    }
}
