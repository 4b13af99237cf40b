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
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            Debug.LogWarning("Could not find object by id: " + attractionID);
            return;
        }

        var settings = attraction.getAttractionSettings();
        AttractionSettingDropdown setting = settingIndex >= 0 && settingIndex < settings.Count ? settings[settingIndex] as AttractionSettingDropdown : null;
        if (setting == null)
        {
            return;
        }

        setting.setValue(value);
    }
}
