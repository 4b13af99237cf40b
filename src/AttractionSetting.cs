/*
 * Base for an attraction's configurable settings. It records the owning attraction and its index
 * when added, holds an optional visibility callback and a change handler, and leaves building the
 * UI element to each subclass.
 */
using UnityEngine;

public abstract class AttractionSetting : SerializedRawObject
{
    public delegate bool VisibilityCallbackHandler();

    public delegate void OnValueChangedHandler();

    private VisibilityCallbackHandler visibilityCallback;

    public Attraction attraction { get; private set; }

    public int settingIndex { get; private set; }

    public Attraction.PanelGroup panelGroup;

    public OnValueChangedHandler OnValueChanged;

    public void onAddedToAttraction(Attraction attraction, int settingIndex)
    {
        this.attraction = attraction;
        this.settingIndex = settingIndex;
    }

    public void setVisibilityCallback(VisibilityCallbackHandler callback)
    {
        visibilityCallback = callback;
    }
    
    public bool isVisible()
    {
        // Without a callback, the setting is always visible.
        return visibilityCallback == null || visibilityCallback();
    }

    public abstract RectTransform instantiateUI();
}
