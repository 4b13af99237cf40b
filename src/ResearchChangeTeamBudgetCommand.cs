/*
 * Sets the budget of one research team, identified by the team's position in the scenario's team
 * list rather than by a reference. The team index also serves as the command's context id.
 */
using System;
using System.Collections.ObjectModel;
using UnityEngine;

public class ResearchChangeTeamBudgetCommand : OrderedBufferedCommand {
    #region SERIALIZED
    [SerializeField] private int teamIndex;
    [SerializeField] private float budget = default;
    #endregion

    /// <summary>
    /// An index of -1 casts to 4294967295 here, which is uint.MaxValue.
    /// </summary>
    public override uint getContextId() {
        return (uint)teamIndex;
    }

    public ResearchChangeTeamBudgetCommand() {
    }

    public ResearchChangeTeamBudgetCommand(ResearchTeam team, float budget) {
        // IndexOf returns -1 when the team is not in the list, and run then drops the command with
        // a warning.
        this.teamIndex = GameController.Instance.park.scenario.research.getTeams().IndexOf(team);
        this.budget = budget;
    }

    public override void run() {
        ReadOnlyCollection<ResearchTeam> researchTeams = GameController.Instance.park.scenario.research.getTeams();
        // The lower and upper bounds are both checked, so an index equal to Count is rejected as
        // well; for example, index 3 with 3 teams is dropped.
        if (this.teamIndex < 0 || researchTeams.Count <= this.teamIndex) {
            Debug.LogWarning("Dropped research change team budget command. Team by index " + this.teamIndex + " not found.");
            return;
        }

        researchTeams[this.teamIndex].setBudget(this.budget);
    }
}
