/*
 * Adds a research team aimed at the second research category. When the scenario already has at
 * least one team, 5000 is first charged as a research transaction, so the first team costs
 * nothing.
 */
using System.Collections.ObjectModel;

public class ResearchAddTeamCommand : OrderedCommand
{
	public override void run()
	{
		ResearchController research = GameController.Instance.park.scenario.research;
		if (research.teamCount > 0)
		{
			GameController.Instance.park.parkInfo.moneyTransaction(-5000f, MonthlyTransactions.Transaction.RESEARCH);
		}
		ReadOnlyCollection<ResearchCategory> categories = research.getCategories();
		ResearchCategory researchCategory = categories[1];
		research.addNewTeam(researchCategory.categoryType, MathUtility.roundToNearest(195f, 50f));
	}
}
