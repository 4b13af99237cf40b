/*
 * Base class for menu tools that raises OnToolClosed when the tool is destroyed; subclasses
 * overriding OnDestroy must call the base to keep that event.
 */
using UnityEngine;
using Parkitect.UI;

public abstract class MenuTool : MonoBehaviour
{
    public delegate void ToolClosedEventHandler();

    [System.NonSerialized] public UIMenuToolButton button;

    public event ToolClosedEventHandler OnToolClosed;

    protected virtual void OnDestroy()
    {
        if (OnToolClosed != null)
        {
            OnToolClosed();
        }
    }
}
