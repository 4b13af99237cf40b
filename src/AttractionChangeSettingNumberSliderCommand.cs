using UnityEngine;

/// <summary>
/// Sets the value of one AttractionSettingNumberSlider of an attraction, found by its index in the attraction's
/// settings.
/// Buffered per attraction and setting, so dragging the control sends one command.
/// </summary>
public class AttractionChangeSettingNumberSliderCommand : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private int settingIndex;
    [SerializeField] private int value;

    public override uint getContextId()
    {
        // Attraction and setting together, e.g. attraction 7, setting 2 gives 702.
        return attractionID * 100 + (uint)settingIndex;
    }

    public AttractionChangeSettingNumberSliderCommand()
    {
    }

    public AttractionChangeSettingNumberSliderCommand(Attraction attraction, int settingIndex, int value)
    {
        attractionID = attraction.objectID;
        this.settingIndex = settingIndex;
        this.value = value;
    }

    public override void run()
    {
        AttractionChangeSettingCommand.findSetting<AttractionSettingNumberSlider>(attractionID, settingIndex)?.setValue(value);
    }
}
