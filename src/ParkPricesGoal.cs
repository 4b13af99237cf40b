/*
 * Percentage goal on the park's price satisfaction rating with a default target of 0.5.
 */
using UnityEngine;

public class ParkPricesGoal : PercentageScenarioGoal
{
    public ParkPricesGoal() : base(
        name: I18N.GetString("Price satisfaction rating"),
        valueDefault: 0.5f)
    { }

    public override string description => I18N.GetString("Have a price satisfaction rating of at least {0}",
        TextUtility.formatPercentage(value, 0));

    /// <summary>
    /// Compares the raw rating directly, with no rounding step.
    /// </summary>
    public override bool isCompleted => GameController.Instance.park.parkInfo.RatingPriceSatisfaction >= value;
    /// <summary>
    /// A rating of 0.4 against 0.5 gives 0.8.
    /// </summary>
    public override float progress => Mathf.Clamp01(GameController.Instance.park.parkInfo.RatingPriceSatisfaction / value);
    public override string progressText => TextUtility.formatPercentage(GameController.Instance.park.parkInfo.RatingPriceSatisfaction, 0);
}
