/// <summary>
/// Scenario goal met when the number of shops whose opened flag is set reaches the target (default
/// 10, range 1 to 100). The shops are recounted on every access to isCompleted, progress and
/// progressText, and progress divides as a float, so 3 open shops against 10 give 0.3 rather than
/// 0.
/// </summary>
public class ShopsCountGoal : NumberScenarioGoal
{
    public ShopsCountGoal() : base(
        name: I18N.GetString("Shops count"),
        valueDefault: 10,
        valueMin: 1,
        valueMax: 100,
        valueStep: 1)
    { }

    public override string description => I18N.GetPluralString("Have at least {0} shop in your park", "Have at least {0} shops in your park",
        value, TextUtility.formatNumber(value));

    private int getShopsCount()
    {
        int count = 0;
        foreach (Shop shop in GameController.Instance.park.getShops())
        {
            if (shop.opened)
                count++;
        }
        return count;
    }

    public override bool isCompleted => getShopsCount() >= value;
    public override float progress => UnityEngine.Mathf.Clamp01(getShopsCount() / (float)value);
    public override string progressText => TextUtility.formatNumber(getShopsCount());
}
