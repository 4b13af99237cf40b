/*
 * Scenario goal met by having enough open coasters whose chosen rating reaches a minimum. The
 * description, isCompleted, progress and progressText each recount the park's attractions through
 * getCoastersCount, which uses getRating to pick the rating by optionIndex. getOptions gives the
 * editor the translated rating names, and addEditorInstances creates the editor panel and binds it
 * to this goal.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// Have a number of coasters whose chosen rating (excitement, intensity or nausea) reaches a
/// minimum.
/// </summary>
public class CoastersGoal : ScenarioGoal, IEditableOptions
{
	/// <summary>
	/// The order matters: getRating reads index 1 as intensity and 2 as nausea, and the description
	/// names the rating by the same index.
	/// </summary>
	private static readonly string[] ratingTypes = { "Excitement", "Intensity", "Nausea" };

	[Serialized]
	public int coasterCount { get; set; }

	/// <summary>
	/// 0 to 1, shown as a percentage.
	/// </summary>
	[Serialized]
	public float minimumRatingValue { get; set; }

	/// <summary>
	/// Index into ratingTypes.
	/// </summary>
	[Serialized]
	public int optionIndex { get; set; }

	public CoastersGoal() : base(name: I18N.GetString("Coasters"))
	{
		// A new goal asks for three coasters rated at least 50 percent.
		coasterCount = 3;
		minimumRatingValue = 0.5f;
	}

	public IEnumerable<string> getOptions()
	{
		foreach (string ratingType in ratingTypes)
		{
			yield return I18N.GetString(ratingType);
		}
	}

	public override string description => I18N.GetPluralString("Have at least {0} coaster with an {1} rating of at least {2}", "Have at least {0} coasters with an {1} rating of at least {2}",
		coasterCount, TextUtility.formatNumber(coasterCount), I18N.GetString(ratingTypes[optionIndex]).ToLowerInvariant(), TextUtility.formatPercentage(minimumRatingValue, 0));

	private float getRating(Attraction attraction)
	{
		switch (optionIndex)
		{
			case 1:
				return attraction.getIntensityRating();
			case 2:
				return attraction.getNauseaRating();
			// Index 0, and any index other than 1 or 2, falls back to excitement.
			default:
				return attraction.getExcitementRating();
		}
	}

	private int getCoastersCount()
	{
		int count = 0;
		foreach (Attraction attraction in GameController.Instance.park.getAttractions())
		{
			// Counts attractions in any state but closed whose category tag begins with the
			// coaster path, ignoring case, so any tag below that path counts too.
			if (attraction.state != Attraction.State.CLOSED && attraction.getCategoryTag().StartsWith("Attractions/Coasters", System.StringComparison.OrdinalIgnoreCase)
				&& getRating(attraction) >= minimumRatingValue)
			{
				count++;
			}
		}
		return count;
	}

	public override bool isCompleted => getCoastersCount() >= coasterCount;
	/// <summary>
	/// A target of zero or less reads as fully done; otherwise 2 of 3 coasters gives about 0.67,
	/// and 4 of 3 is capped at 1.
	/// </summary>
	public override float progress => coasterCount <= 0 ? 1 : Mathf.Clamp01(getCoastersCount() / (float)coasterCount);
	/// <summary>
	/// Shows only the current count, not the target.
	/// </summary>
	public override string progressText => TextUtility.formatNumber(getCoastersCount());

	public override void addEditorInstances(List<UIEntry<IEditable>> editorsList)
	{
		UIEntry<IEditable> editor = Object.Instantiate<GoalCoastersEditorPanel>(ScriptableSingleton<UIAssetManager>.Instance.coastersEditorPanelGO);
		editor.setObject(this);
		editorsList.Add(editor);
	}
}
