/*
 * Mouse tool that copies the colors of a clicked object into a four-entry palette. tick handles a
 * left-click by finding the object under the cursor and its nearest CustomColorsAbstract
 * component. If that component allows picking, the colors go out through OnColorsPicked and the
 * tool removes itself from GameController, so one pick ends the tool. While the tool is enabled
 * the cursor shows COLOR_PICKING.
 */
using UnityEngine;

public class ColorPickerTool : AbstractMouseTool {
    public delegate void OnColorsPickedHandler(Color[] paletteColors);

    public event OnColorsPickedHandler OnColorsPicked;

    public void tick() {
        if (Input.GetMouseButtonDown(0)) {
            Utility.ObjectBelowMouseInfo objectInfo = Utility.getObjectBelowMouse();

            if (objectInfo.hitObject != null) {
                // GetComponentInParent searches the hit object and its ancestors, so clicking a
                // child mesh still finds the owner's colors.
                CustomColorsAbstract customColors = objectInfo.hitObject.gameObject.GetComponentInParent<CustomColorsAbstract>();
                if (customColors != null && customColors.canPickColor) {
                    Color[] colors = customColors.getColors();
                    
                    // Fixed size four: missing entries stay black and extra source colors are
                    // dropped, e.g. two source colors give [c0, c1, black, black].
                    Color[] paletteColors = new Color[4];
                    for (int i = 0; i < paletteColors.Length; i++) {
                        paletteColors[i] = Color.black;
                    }

                    for (int i = 0; i < colors.Length && i < paletteColors.Length; i++) {
                        paletteColors[i] = colors[i];
                    }

                    if (OnColorsPicked != null) {
                        OnColorsPicked(paletteColors);
                    }

                    GameController.Instance.removeMouseTool(this);
                }
            }
        }
    }

    public override void onMouseToolEnable() {
        base.onMouseToolEnable();
        CursorManager.Instance.setCursorType(CursorType.COLOR_PICKING);
    }

    public override void onMouseToolDisable() {
        base.onMouseToolDisable();

        // The cursor is reset only if it still shows the picking cursor, so a cursor set by
        // something else in between is left alone.
        if (CursorManager.Instance.cursorType == CursorType.COLOR_PICKING) {
            CursorManager.Instance.setCursorType(CursorType.DEFAULT);
        }
    }

    public override bool canEscapeMouseTool() {
        return true;
    }

    public override GameController.GameFeature getDisallowedFeatures() {
        // Picking is disabled while this tool is active.
        return GameController.GameFeature.Picking;
    }
}
