/// <summary>
/// Scenario goal met when enough attractions that aren't CLOSED carry a category tag starting with
/// "Attractions/Thrill Rides", matched case-insensitively so deeper tags under it count too. The
/// attractions are rescanned on each property access, and progress divides as a float, so 4 rides
/// against a target of 10 give 0.4.
/// </summary>
public class ThrillRidesCountGoal : NumberScenarioGoal
{
    public ThrillRidesCountGoal() : base(
        name: I18N.GetString("Thrill rides count"),
        valueDefault: 10,
        valueMin: 1,
        valueMax: 100,
        valueStep: 1)
    { }


    public override string description => I18N.GetPluralString("Have at least {0} thrill ride in your park", "Have at least {0} thrill rides in your park",
        value, TextUtility.formatNumber(value));

    private int getThrillRidesCount()
    {
        int count = 0;
        foreach (Attraction attraction in GameController.Instance.park.getAttractions())
        {
            if (attraction.state != Attraction.State.CLOSED && attraction.getCategoryTag().StartsWith("Attractions/Thrill Rides", System.StringComparison.OrdinalIgnoreCase))
                count++;
        }
        return count;
    }

    public override bool isCompleted => getThrillRidesCount() >= value;
    public override float progress => UnityEngine.Mathf.Clamp01(getThrillRidesCount() / (float)value);
    public override string progressText => TextUtility.formatNumber(getThrillRidesCount());
}
