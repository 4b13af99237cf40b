/*
 * Implements a dropdown setting that stores the selected option index as a serialized int,
 * starting at the default. instantiateUI clones the dropdown prefab, binds it to this setting and
 * sets its label.
 */
using Parkitect.UI;
using UnityEngine;

public class AttractionSettingDropdown : AttractionSetting
{
    [Serialized] public int value;
    private string labelText;

    public int defaultValue { get; private set; }
    
    public string[] optionTexts { get; private set; }

    public AttractionSettingDropdown(int defaultValue, string labelText, params string[] optionTexts)
    {
        this.defaultValue = defaultValue;
        value = defaultValue;
        this.labelText = labelText;
        this.optionTexts = optionTexts;
    }
    
    public override RectTransform instantiateUI()
    {
        AttractionSettingDropdownUI ui = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionSettingDropdownUIGO);
        ui.setAttractionSettingDropdown(this);
        ui.setLabelText(labelText);

        return ui.GetComponent<RectTransform>();
    }

    public void setValue(int value)
    {
        // Setting the current index again is a no-op, so OnValueChanged fires only on a real
        // change. The index is not checked against optionTexts.
        if (this.value == value) return;

        this.value = value;
        OnValueChanged?.Invoke();
    }
}
