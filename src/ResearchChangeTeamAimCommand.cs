/*
 * Changes a research team's aim, with both the team and the aim sent as list indices. The
 * constructor stores the team's position in the current team list. run checks both indices against
 * the current lists and drops the command with a warning when either is out of range.
 */
using System.Collections.ObjectModel;
using UnityEngine;

public class ResearchChangeTeamAimCommand : OrderedCommand
{
	[SerializeField]
	private int teamIndex;

	[SerializeField]
	private int aimIndex;

	public ResearchChangeTeamAimCommand()
	{
	}

	public ResearchChangeTeamAimCommand(ResearchTeam team, int aimIndex)
	{
		// IndexOf gives -1 for a team not in the list, which run then rejects.
		teamIndex = GameController.Instance.park.scenario.research.getTeams().IndexOf(team);
		this.aimIndex = aimIndex;
	}

	public override void run()
	{
		ReadOnlyCollection<ResearchTeam> teams = GameController.Instance.park.scenario.research.getTeams();
		if (teamIndex < 0 || teams.Count <= teamIndex)
		{
			Debug.LogWarning("Dropped research change team aim command. Team by index " + teamIndex + " not found.");
			return;
		}
		ReadOnlyCollection<ResearchCategory> categories = GameController.Instance.park.scenario.research.getCategories();
		if (aimIndex < 0 || categories.Count <= aimIndex)
		{
			Debug.LogWarning("Dropped research change team aim command. Category by index " + aimIndex + " not found.");
			return;
		}
		// The aim index selects a category by position, and the team gets that category's type.
		ResearchCategory researchCategory = categories[aimIndex];
		teams[teamIndex].setCategory(researchCategory.categoryType);
	}
}
