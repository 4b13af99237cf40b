using UnityEngine;

/// <summary>
/// What the AttractionChangeSetting...Command classes share: the setting of one type at an index of an attraction's
/// settings, or null.
/// </summary>
public static class AttractionChangeSettingCommand
{
    public static T findSetting<T>(uint attractionID, int settingIndex) where T : AttractionSetting
    {
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            Debug.LogWarning("Could not find object by id: " + attractionID);
            return null;
        }

        var settings = attraction.getAttractionSettings();
        return settingIndex >= 0 && settingIndex < settings.Count ? settings[settingIndex] as T : null;
    }
}
