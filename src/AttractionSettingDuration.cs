/*
 * Implements a duration setting in seconds, adjusted in 15-second steps. Its step range defaults
 * to roughly half to one and a half times the default duration, unless explicit minimum or maximum
 * seconds have been set. setValue stores the new seconds and fires OnValueChanged only when the
 * value differs.
 */
using Parkitect.UI;
using UnityEngine;

public class AttractionSettingDuration : AttractionSetting
{
    public const int durationStepSize = 15; //seconds
    
    [Serialized] public int duration;
    private string labelText;
    
    public int defaultDuration { get; private set; }

    public int minimumDurationSteps
    {
        get
        {
            // -1 means no explicit minimum. With a default of 60: RoundToInt(30) is 30, (60 - 30)
            // / 15 is 2, and Max(1, 2) gives 2 steps (30 s). The integer division floors, and the
            // minimum is never below 1 step.
            if (__minimumDuration < 0)
            {
                return Mathf.Max(1, (defaultDuration - Mathf.RoundToInt(defaultDuration / 2f)) / durationStepSize);
            }

            // Explicit minimum seconds are floored to whole steps, for example 40 s becomes 2
            // steps.
            return __minimumDuration / durationStepSize;
        }
    }

    private int __minimumDuration = -1;

    public int maximumDurationSteps
    {
        get
        {
            if (__maximumDuration < 0)
            {
                // With a default of 60: 60 / 15 + 1 is 5, (60 + 30) / 15 is 6, so the result is 6
                // steps (90 s). The first term keeps the maximum at least one step above the
                // default.
                return Mathf.Max(defaultDuration/durationStepSize + 1, (defaultDuration + Mathf.RoundToInt(defaultDuration / 2f))/durationStepSize);
            }

            return __maximumDuration / durationStepSize;
        }
    }

    private int __maximumDuration = -1;

    public AttractionSettingDuration(int defaultDuration) : this(defaultDuration, I18N.GetString("Duration"))
    {
    }

    public AttractionSettingDuration(int defaultDuration, string labelText)
    {
        setDefaultDuration(defaultDuration);
        this.labelText = labelText;
    }

    public void setDefaultDuration(int defaultDuration)
    {
        this.defaultDuration = defaultDuration;

        this.defaultDuration = defaultDuration;
        // Changing the default also resets the current duration to it.
        this.duration = defaultDuration;
    }

    public void setMinimumDuration(int minimumDuration)
    {
        this.__minimumDuration = minimumDuration;
    }
    
    public void setMaximumDuration(int maximumDuration)
    {
        this.__maximumDuration = maximumDuration;
    }

    public override RectTransform instantiateUI()
    {
        AttractionSettingDurationUI ui = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionSettingDurationUIGO);
        
        ui.setAttractionSettingDuration(this);
        ui.setLabelText(labelText);
        return ui.GetComponent<RectTransform>();
    }

    public void setValue(int value)
    {
        if (this.duration == value) return;
        
        this.duration = value;
        OnValueChanged?.Invoke();
    }
}
