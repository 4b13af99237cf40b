using UnityEngine;

/// <summary>
/// Sets an attraction's music volume. Buffered per attraction, so dragging the slider sends one
/// command.
/// </summary>
public class AttractionChangeRideMusicVolumeCommand : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private float volume;

    public override uint getContextId()
    {
        return attractionID;
    }

    public AttractionChangeRideMusicVolumeCommand()
    {
    }

    public AttractionChangeRideMusicVolumeCommand(Attraction attraction, float volume)
    {
        attractionID = attraction.objectID;
        this.volume = volume;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            return;
        }

        attraction.setRideMusicVolume(volume);
    }
}
