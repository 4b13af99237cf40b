/*
 * Toggles a brush tool that repaints existing paths with the builder's current style and picker
 * colors. While the tool is active and the left button is held over a usable area, each new path
 * under the mouse gets a ChangePathStyleCommand if it belongs to the park and its prefab matches
 * the builder's. A guest entrance also matches while normal paths are selected. lastHitObject
 * stops the same path from being sent twice during one press, and it is cleared on mouse up. The
 * tool's enable and disable events keep the toggle in sync.
 */
using UnityEngine;
using UnityEngine.UI;

public class PathBuilderBrushButton : MonoBehaviour
{
    public PathBuilder pathBuilder;

    private PathBrushTool pathBrushTool = new PathBrushTool();
    private Toggle toggle;
    private Path lastHitObject = null;

    private void Awake()
    {
        toggle = GetComponent<Toggle>();
        // If the tool is turned off elsewhere, for example by escaping it, the toggle turns off
        // too.
        pathBrushTool.OnDisabled += () => { toggle.isOn = false; };
        pathBrushTool.OnEnabled += () => { toggle.isOn = true; };
    }

    private void OnDestroy()
    {
        GameController.Instance.removeMouseTool(pathBrushTool);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButton(0) && UIUtility.isMouseUsable() && GameController.Instance.isActiveMouseTool(pathBrushTool))
        {
            Utility.ObjectBelowMouseInfo objectBelowMouseInfo = Utility.getObjectBelowMouse<Path>();
            if (!objectBelowMouseInfo.hitSomething) return;

            Path path = objectBelowMouseInfo.hitObject as Path;
            // For example, while queues are selected, hovering a normal path fails the prefab
            // check and is ignored.
            if (path == null || (path.getPrefabType() != pathBuilder.getPathPrefab() && !(pathBuilder.getPathPrefab() == Prefabs.Path && path.getPrefabType() == Prefabs.GuestEntrance)) || (path == lastHitObject) || !path.belongsToPark()) return;
            lastHitObject = path;
            CommandController.Instance.addCommand(new ChangePathStyleCommand(path, pathBuilder.getPathStyleID(), pathBuilder.colorPickerButton.getColors()));
        }

        if (Input.GetMouseButtonUp(0))
        {
            // Releasing the button lets the next press repaint the last path again.
            lastHitObject = null;
        }
    }

    public void onStartPathBrush()
    {
        // The build buttons are locked while the brush is on.
        pathBuilder.buildButtonsCanvasGroup.interactable = !toggle.isOn;

        if (toggle.isOn)
        {
            GameController.Instance.enableMouseTool(pathBrushTool);
        }
        else
        {
            GameController.Instance.removeMouseTool(pathBrushTool);
        }
    }

    private class PathBrushTool : AbstractMouseTool
    {
        public override void onMouseToolEnable()
        {
            base.onMouseToolEnable();
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.COLOR_DRAWING);
        }

        public override void onMouseToolDisable()
        {
            base.onMouseToolDisable();
            // The default cursor is restored only if the color-drawing cursor is still set, so a
            // cursor from another tool is kept.
            if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_DRAWING) ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
        }

        public override bool canEscapeMouseTool()
        {
            return true;
        }

        public override GameController.GameFeature getDisallowedFeatures()
        {
            // Picking and deleting are blocked while the brush is active.
            return GameController.GameFeature.Picking | GameController.GameFeature.Delete;
        }
    }
}
