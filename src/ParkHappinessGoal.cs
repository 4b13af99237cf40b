/*
 * Percentage goal on the park's happiness rating with a default target of 0.5.
 */
using UnityEngine;

public class ParkHappinessGoal : PercentageScenarioGoal
{
    public ParkHappinessGoal() : base(
        name: I18N.GetString("Happiness rating"),
        valueDefault: 0.5f)
    { }

    public override string description => I18N.GetString("Have a happiness rating of at least {0}",
        TextUtility.formatPercentage(value, 0));

    /// <summary>
    /// The rating passes through roundToNearest with step 0.01 before comparing, while progress
    /// uses the raw rating.
    /// </summary>
    public override bool isCompleted => MathUtility.roundToNearest(GameController.Instance.park.parkInfo.RatingHappiness, 0.01f) >= value;
    /// <summary>
    /// A rating of 0.4 against 0.5 gives 0.8.
    /// </summary>
    public override float progress => Mathf.Clamp01(GameController.Instance.park.parkInfo.RatingHappiness / value);
    public override string progressText => TextUtility.formatPercentage(GameController.Instance.park.parkInfo.RatingHappiness, 0);
}
