using UnityEngine;

/// <summary>
/// Sets the value of one AttractionSettingDuration of an attraction, found by its index in the attraction's
/// settings.
/// Buffered per attraction and setting, so dragging the control sends one command.
/// </summary>
public class AttractionChangeSettingDurationCommand : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private int settingIndex;
    [SerializeField] private int duration;

    public override uint getContextId()
    {
        // Attraction and setting together, e.g. attraction 7, setting 2 gives 702.
        return attractionID * 100 + (uint)settingIndex;
    }

    public AttractionChangeSettingDurationCommand()
    {
    }

    public AttractionChangeSettingDurationCommand(Attraction attraction, int settingIndex, int duration)
    {
        attractionID = attraction.objectID;
        this.settingIndex = settingIndex;
        this.duration = duration;
    }

    public override void run()
    {
        AttractionChangeSettingCommand.findSetting<AttractionSettingDuration>(attractionID, settingIndex)?.setValue(duration);
    }
}
