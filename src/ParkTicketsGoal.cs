/// <summary>
/// Scenario goal met when the park's totalGuests count reaches the target (default 2000, range 1 to
/// 1000000, step 100); progress is that count over the target, clamped to 0..1, so 500 of 2000
/// gives 0.25, and the description picks singular or plural wording from the target.
/// </summary>
public class ParkTicketsGoal : NumberScenarioGoal
{
    public ParkTicketsGoal()
        : base(
            name: I18N.GetString("Park tickets"),
            valueDefault: 2000,
            valueMin: 1,
            valueMax: 1000000,
            valueStep: 100)
    { }


    public override string description => I18N.GetPluralString("Sell at least {0} park ticket", "Sell at least {0} park tickets",
        value, TextUtility.formatNumber(value));

    public override bool isCompleted => GameController.Instance.park.parkInfo.totalGuests >= value;
    public override float progress => UnityEngine.Mathf.Clamp01((float)GameController.Instance.park.parkInfo.totalGuests / (float)value);
    public override string progressText => TextUtility.formatNumber(GameController.Instance.park.parkInfo.totalGuests);
}
