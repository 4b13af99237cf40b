/*
 * Sets an attraction's fill-amount wait from the object ID and the value the command carries. When
 * no attraction matches the ID on run, the command does nothing and logs nothing.
 */
using System;
using UnityEngine;

[Serializable]
public class AttractionChangeFillAmountWaitCommand : OrderedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private Attraction.FillAmountWait fillAmountWait;

    public AttractionChangeFillAmountWaitCommand()
    {
    }

    public AttractionChangeFillAmountWaitCommand(Attraction attraction, Attraction.FillAmountWait fillAmountWait)
    {
        attractionID = attraction.objectID;
        this.fillAmountWait = fillAmountWait;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            return;
        }

        attraction.setFillAmountWait(fillAmountWait);
    }
}
