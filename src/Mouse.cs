/*
 * Mouse tools get enable, disable and remove callbacks and report escape and disallowed features.
 * Ticked tools also tick, and selectable objects handle clicks.
 */
using UnityEngine;

public interface IMouseTool
{
    void onMouseToolEnable();

    void onMouseToolDisable();

    void onMouseToolRemove();

    bool canEscapeMouseTool();

    GameController.GameFeature getDisallowedFeatures();
}
public interface IMouseSelectable
{
    GameObject gameObject { get; }

    bool canBeSelected();

    bool onClicked();
}
public interface IMouseToolTicked : IMouseTool
{
    void tick();
}
