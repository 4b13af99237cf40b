/// <summary>
/// A deco that only the scenario editor offers and lets players select; in a played park it stays
/// where the editor put it.
/// </summary>
public class ScenarioEditorOnlyDeco : Deco
{
    public override bool isAvailable()
    {
        return GameController.Instance.isInScenarioEditor && base.isAvailable();
    }

    public override bool canBeSelected()
    {
        return GameController.Instance.isInScenarioEditor && base.canBeSelected();
    }
}
