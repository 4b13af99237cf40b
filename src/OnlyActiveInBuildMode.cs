/*
 * Shows its GameObject only while a construct or color cursor, a builder tool or the selection
 * tool is active. It re-checks whenever the mouse tool or the cursor changes. In the editor it
 * also tags itself and every descendant with the build mode tag.
 */
using System.Collections.Generic;
using UnityEngine;

public class OnlyActiveInBuildMode : MonoBehaviour
{
    public static string BuildModeTag = "BuildMode";

    /// <summary>
    /// Checks once for the right initial state, then subscribes; the subscription stays while the
    /// object is inactive, so it can switch itself back on.
    /// </summary>
    void Awake()
    {
        activeMouseToolChanged();
        InternalEventManager.Instance.OnActiveMouseToolChanged += activeMouseToolChanged;
        InternalEventManager.Instance.OnCursorChanged += activeMouseToolChanged;
    }


    //needed to keep the old scene files valid
    void OnValidate()
    {
        // Breadth-first walk over this object and every descendant.
        Queue<GameObject> gosToFix = new Queue<GameObject>(1);
        gosToFix.Enqueue(gameObject);

        while (gosToFix.Count > 0)
        {
            GameObject go = gosToFix.Dequeue();

            foreach (Transform o in go.transform)
            {
                gosToFix.Enqueue(o.gameObject);
            }

            // set tag in all cases, even if it has no children
            if (!go.CompareTag(BuildModeTag))
            {
                go.tag = BuildModeTag;
            }
        }
    }

    void OnDestroy()
    {
        InternalEventManager.Instance.OnActiveMouseToolChanged -= activeMouseToolChanged;
        InternalEventManager.Instance.OnCursorChanged -= activeMouseToolChanged;
    }

    private void activeMouseToolChanged()
    {
        IMouseTool activeMouseTool = GameController.Instance.getActiveMouseTool();

        gameObject.SetActive(
            ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.CONSTRUCT ||
            ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_PICKING ||
            ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_DRAWING ||
            activeMouseTool is BuilderBase ||
            activeMouseTool is ObjectSelectionTool
        );
    }
}
