/*
 * Lists the scenario's goals as editor panels, lets the user add a goal of a chosen type, and
 * offers a dropdown for an optional time restraint. The timespans list runs parallel to the
 * dropdown options, so an option index selects the value at the same index, and reloadGoals maps
 * the stored value back to an index. The whole goal list is rebuilt on every onGoalsChanged, which
 * is subscribed in Awake and unsubscribed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Parkitect.UI {
    public class GoalsEditorTab : MonoBehaviour {
        [SerializeField]
        private RectTransform goalsContainer = null;
        [SerializeField]
        private TMP_Dropdown goalTypesDropdown = null;
        [SerializeField]
        private GoalEditorPanel goalEditorPanelGO = null;
        [SerializeField]
        private TMP_Dropdown timespansDropdown = null;

        private List<int> timespans = new List<int>();

        private void Awake() {
            // Index 0 is None with a value of 0, which keeps the two lists aligned.
            timespansDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("None")));
            timespans.Add(0);
            
            addTimeSpanMonths(1, 2, 3, 6, 9);
            addTimeSpanYears(1);

            // Both lists are filled before reloadGoals, which looks up the current time restraint
            // in them.
            loadGoalTypes();
            reloadGoals();

            GameController.Instance.park.scenario.goals.onGoalsChanged += reloadGoals;
        }

        private void addTimeSpanMonths(params int[] months) {
            timespansDropdown.AddOptions(months.Select((int m) => TextUtility.formatTimespan(100 * m * 3, true)).ToList());
            // One month is 300 units here, so months 1, 2, 3, 6 and 9 give 300, 600, 900, 1800 and
            // 2700.
            timespans.AddRange(months.Select((int m) => 100 * m * 3));
        }

        private void addTimeSpanYears(params int[] years) {
            timespansDropdown.AddOptions(years.Select((int y) => TextUtility.formatTimespan(3600 * y, true)).ToList());
            // One year is 3600, which matches twelve months of 300.
            timespans.AddRange(years.Select((int y) => 3600 * y));
        }

        private void OnDestroy() {
            GameController.Instance.park.scenario.goals.onGoalsChanged -= reloadGoals;
        }

        private void loadGoalTypes() {
            List<string> names = new List<string>();

            foreach (IScenarioGoal goal in GameController.Instance.park.scenario.goals.getGoalTypes()) {
                names.Add(goal.editorName);
            }
            
            goalTypesDropdown.ClearOptions();
            goalTypesDropdown.AddOptions(names);
        }

        public void timespanSelected(int index) {
            GameController.Instance.park.scenario.goals.timeRestraint = timespans[index];
        }

        private void reloadGoals() {
            // update time restraint timespan
            int currentTimespanIndex = timespans.IndexOf(GameController.Instance.park.scenario.goals.timeRestraint);
            timespansDropdown.value = currentTimespanIndex;

            //clear current goals from view
            foreach (RectTransform goalTransform in goalsContainer) {
                Destroy(goalTransform.gameObject);
            }

            //re add them
            List<IScenarioGoal> goals =
                new List<IScenarioGoal>(GameController.Instance.park.scenario.goals.getGoals());
            // Sorted by editor name ignoring case, so the panel order stays stable across
            // rebuilds.
            goals.Sort((l, r) => string.Compare(l.editorName, r.editorName, System.StringComparison.InvariantCultureIgnoreCase));

            foreach (IScenarioGoal goal in goals) {
                GoalEditorPanel panel = GameObject.Instantiate(goalEditorPanelGO);
                panel.setObject(goal);
                panel.transform.SetParent(goalsContainer, false);
            }
        }

        public void addGoal() {
            IScenarioGoal[] goalTypes = GameController.Instance.park.scenario.goals.getGoalTypes();

            if (goalTypesDropdown.value >= 0 && goalTypesDropdown.value < goalTypes.Length) {
                // Creates a new goal of the same type as the chosen prototype through its
                // parameterless constructor.
                IScenarioGoal goal = System.Activator.CreateInstance(goalTypes[goalTypesDropdown.value].GetType()) as IScenarioGoal;
                GameController.Instance.park.scenario.goals.addGoal(goal);
            }
        }
    }
}
