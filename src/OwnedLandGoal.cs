/// <summary>
/// Scenario goal met once the park owns at least the target number of land tiles (default 2500,
/// range 1 to 250000, step 10); progress divides the owned count by the target as floats and
/// clamps, so 1000 of 2500 gives 0.4.
/// </summary>
public class OwnedLandGoal : NumberScenarioGoal
{
    public OwnedLandGoal()
        : base(
            name: I18N.GetString("Owned land"),
            valueDefault: 2500,
            valueMin: 1,
            valueMax: 250000,
            valueStep: 10)
    { }


    public override string description => I18N.GetString("Own at least {0} tiles of land",
        TextUtility.formatNumber(value));

    public override bool isCompleted => GameController.Instance.park.getOwnedLandTilesCount() >= value;
    public override float progress => UnityEngine.Mathf.Clamp01((float)GameController.Instance.park.getOwnedLandTilesCount() / (float)value);
    public override string progressText => TextUtility.formatNumber(GameController.Instance.park.getOwnedLandTilesCount());
}
