/*
 * Removes a research team from the scenario. The team is identified by its index in the team list,
 * and run resolves that index again against the current list.
 */
using System;
using System.Collections.ObjectModel;
using UnityEngine;

public class ResearchRemoveTeamCommand : OrderedCommand {
    #region SERIALIZED
    [SerializeField] private int teamIndex;
    #endregion

    public ResearchRemoveTeamCommand() {
    }

    public ResearchRemoveTeamCommand(ResearchTeam team) {
        // IndexOf gives -1 for a team that is not in the list, and run rejects any negative index.
        this.teamIndex = GameController.Instance.park.scenario.research.getTeams().IndexOf(team);
    }

    public override void run() {
        ReadOnlyCollection<ResearchTeam> researchTeams = GameController.Instance.park.scenario.research.getTeams();
        // Reject an index outside the current list before it is used, so an index of -1, or one
        // equal to Count or beyond it, is logged and dropped instead of read.
        if (this.teamIndex < 0 || researchTeams.Count <= this.teamIndex) {
            Debug.LogWarning("Dropped research remove team command. Team by index " + this.teamIndex + " not found.");
            return;
        }
        
        GameController.Instance.park.scenario.research.removeTeam(researchTeams[this.teamIndex]);
    }
}
