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
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            Debug.LogWarning("Could not find object by id: " + attractionID);
            return;
        }

        var settings = attraction.getAttractionSettings();
        AttractionSettingToggle setting = settingIndex >= 0 && settingIndex < settings.Count ? settings[settingIndex] as AttractionSettingToggle : null;
        if (setting == null)
        {
            return;
        }

        setting.setValue(value);
    }
}
