/*
 * Percentage goal on the park's decoration rating with a default target of 0.5.
 */
using UnityEngine;

public class ParkDecorationGoal : PercentageScenarioGoal
{
    public ParkDecorationGoal() : base(
        name: I18N.GetString("Decoration rating"),
        valueDefault: 0.5f)
    { }

    public override string description => I18N.GetString("Have a decoration rating of at least {0}",
        TextUtility.formatPercentage(value, 0));

    /// <summary>
    /// The rating passes through roundToNearest with step 0.01 before comparing, while progress
    /// uses the raw rating.
    /// </summary>
    public override bool isCompleted => MathUtility.roundToNearest(GameController.Instance.park.parkInfo.RatingDecoration, 0.01f) >= value;
    /// <summary>
    /// A rating of 0.25 against 0.5 gives 0.5.
    /// </summary>
    public override float progress => Mathf.Clamp01(GameController.Instance.park.parkInfo.RatingDecoration / value);
    public override string progressText => TextUtility.formatPercentage(GameController.Instance.park.parkInfo.RatingDecoration, 0);
}
