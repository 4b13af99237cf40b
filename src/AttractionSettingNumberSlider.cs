/*
 * Implements an integer slider setting whose default, minimum and maximum are fixed at
 * construction. instantiateUI clones the slider prefab and binds it to this setting.
 */
using Parkitect.UI;
using UnityEngine;

public class AttractionSettingNumberSlider : AttractionSetting
{
    [Serialized] public int value;
    private string labelText;
    
    public int defaultValue { get; private set; }

    public int minimumValue { get; private set; }

    public int maximumValue { get; private set; }

    public AttractionSettingNumberSlider(int defaultValue, int minimumValue, int maximumValue, string labelText)
    {
        this.defaultValue = defaultValue;
        this.minimumValue = minimumValue;
        this.maximumValue = maximumValue;
        value = defaultValue;

        this.labelText = labelText;
    }

    public override RectTransform instantiateUI()
    {
        AttractionSettingNumberSliderUI ui = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionSettingNumberSliderUIGO);

        ui.setAttractionSettingRounds(this);
        ui.setLabelText(labelText);

        return ui.GetComponent<RectTransform>();
    }

    public void setValue(int value)
    {
        // Repeating the current value does not fire OnValueChanged. setValue does not compare the
        // value with minimumValue or maximumValue.
        if (this.value == value) return;

        this.value = value;
        OnValueChanged?.Invoke();
    }
}
