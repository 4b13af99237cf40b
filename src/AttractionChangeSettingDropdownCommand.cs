using UnityEngine;

/// <summary>
/// Sets the value of one AttractionSettingDropdown of an attraction, found by its index in the attraction's
/// settings.
/// </summary>
public class AttractionChangeSettingDropdownCommand : OrderedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private int settingIndex;
    [SerializeField] private int value;

    public AttractionChangeSettingDropdownCommand()
    {
    }

    public AttractionChangeSettingDropdownCommand(Attraction attraction, int settingIndex, int value)
    {
        attractionID = attraction.objectID;
        this.settingIndex = settingIndex;
        this.value = value;
    }

    public override void run()
    {
        AttractionChangeSettingCommand.findSetting<AttractionSettingDropdown>(attractionID, settingIndex)?.setValue(value);
    }
}
