/*
 * Sets an attraction's ride music by a song reference name. The attraction is resolved from its
 * object ID on run, and nothing happens when it cannot be found.
 */
using System;
using UnityEngine;

[Serializable]
public class AttractionChangeRideMusicCommand : OrderedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private string songReferenceName;

    public AttractionChangeRideMusicCommand()
    {
    }

    public AttractionChangeRideMusicCommand(Attraction attraction, string songReferenceName)
    {
        attractionID = attraction.objectID;
        this.songReferenceName = songReferenceName;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            return;
        }

        attraction.setRideMusic(songReferenceName);
    }
}
