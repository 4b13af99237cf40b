/*
 * Counts newly built attractions toward the rides achievement. initialize subscribes check to
 * OnAttractionAdded, and check adds 1 to progress for each attraction not flagged as deserialized.
 * deInitialize removes the handler.
 */
using System;

internal class BuildXRides : AbstractIntegerProgressableAchievement
{
    public BuildXRides(String statName, String name, uint[] progressTicks, uint unlockValue) : 
        base(statName, name, progressTicks, unlockValue)
    {
    }

    public override void initialize()
    {
        EventManager.Instance.OnAttractionAdded += check;
    }

    private void check(Attraction attraction)
    {
        // Attractions flagged as deserialized are not counted, so only attractions built in play
        // raise progress.
        if (!attraction.isDeserialized)
        {
            setProgress(progress + 1);
        }
    }

    public override void deInitialize()
    {
        // When no EventManager exists, unsubscribing is skipped instead of going through Instance.
        if (EventManager.Exists)
        {
            EventManager.Instance.OnAttractionAdded -= check;
        }
    }
}
