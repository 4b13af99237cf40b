using UnityEngine;

/// <summary>
/// Sets the value of one AttractionSettingToggle of an attraction, found by its index in the attraction's
/// settings.
/// </summary>
public class AttractionChangeSettingToggleCommand : OrderedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private int settingIndex;
    [SerializeField] private bool value;

    public AttractionChangeSettingToggleCommand()
    {
    }

    public AttractionChangeSettingToggleCommand(Attraction attraction, int settingIndex, bool value)
    {
        attractionID = attraction.objectID;
        this.settingIndex = settingIndex;
        this.value = value;
    }

    public override void run()
    {
        AttractionChangeSettingCommand.findSetting<AttractionSettingToggle>(attractionID, settingIndex)?.setValue(value);
    }
}
