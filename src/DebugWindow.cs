/*
 * Base class for the debug panels. Each subclass supplies a name and its controls. OnGUI draws
 * them in a scrollable column that starts at x 180, is getWidth() wide and fills the screen
 * height, but only while the debug preferences ask for debug UI.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class DebugWindow : MonoBehaviour
{
    protected Vector2 scrollPosition;

    
    public abstract string getName();
    protected abstract void drawUI();

    protected GameController gameController
    {
        get
        {
            return GameController.Instance;
        }
    }

    protected virtual void Awake()
	{
	}

    public virtual void OnGUI()
    {
        if (!ScriptableSingleton<DebugPreferences>.Instance.drawDebugUI)
        {
            // dont render anything!
            return;
        }

        GUILayout.BeginArea(new Rect(180, 0, getWidth(), Screen.height));
        GUI.Box(new Rect(0, 0, getWidth(), Screen.height), "");

        // The offset is kept in a field because OnGUI runs many times per frame; BeginScrollView
        // returns the offset after the user's scrolling.
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);

        GUILayout.Label(getName());

        drawUI();

        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    protected virtual float getWidth()
    {
        return 220;
    }
}
