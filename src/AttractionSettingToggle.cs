/*
 * Implements a boolean setting. Its value is changed only through setValue, which fires
 * OnValueChanged on real changes; instantiateUI clones the toggle prefab and binds it.
 */
using Parkitect.UI;
using UnityEngine;

public class AttractionSettingToggle : AttractionSetting
{
    /// <summary>
    /// The private setter keeps setValue as the only outside path, so every change reaches
    /// OnValueChanged listeners.
    /// </summary>
    [Serialized] public bool value { get; private set; }

    public bool defaultValue { get; private set; }

    private string labelText;

    public AttractionSettingToggle(bool defaultValue, string labelText)
    {
        this.defaultValue = defaultValue;
        value = defaultValue;

        this.labelText = labelText;
    }

    public override RectTransform instantiateUI()
    {
        AttractionSettingToggleUI ui = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionSettingToggleUIGO);

        ui.setAttractionSettingToggle(this);
        ui.setLabelText(labelText);

        return ui.GetComponent<RectTransform>();
    }

    public void setValue(bool value)
    {
        if (this.value == value) return;

        this.value = value;
        OnValueChanged?.Invoke();
    }
}
