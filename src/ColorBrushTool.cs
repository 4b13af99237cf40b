/// <summary>
/// The mouse tool of the color brush: shows the brush cursor and keeps clicks from selecting
/// objects while strokes recolor them (the brush window does the painting).
/// </summary>
public class ColorBrushTool : AbstractMouseTool
{
    public override void onMouseToolEnable()
    {
        base.onMouseToolEnable();
        CursorManager.Instance.setCursorType(CursorType.COLOR_DRAWING);
    }

    public override void onMouseToolDisable()
    {
        base.onMouseToolDisable();

        // Leaves a cursor set meanwhile by another tool alone.
        if (CursorManager.Instance.cursorType == CursorType.COLOR_DRAWING)
        {
            CursorManager.Instance.setCursorType(CursorType.DEFAULT);
        }
    }

    public override bool canEscapeMouseTool()
    {
        return true;
    }

    public override GameController.GameFeature getDisallowedFeatures()
    {
        return GameController.GameFeature.Picking;
    }
}
