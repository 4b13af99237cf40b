/*
 * Shows one scenario goal in the editor: its name, an optional flag, the goal's own editor widgets
 * and a sorted list of its rewards, with controls to add a reward of a chosen type or delete the
 * goal. setObject subscribes to the goal's OnRewardsChanged and unbind removes that handler, so
 * the reward list is rebuilt from scratch whenever the bound goal reports a change. The reward
 * type dropdown and addReward both read getRewardTypes, so a dropdown index maps to the array
 * entry at the same position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI {
    public class GoalEditorPanel : UIEntry<IScenarioGoal> {
        [SerializeField]
        private TextMeshProUGUI nameLabel = null;
        [SerializeField]
        private RectTransform editorContainer = null;
        [SerializeField]
        private TMP_Dropdown rewardTypesDropdown = null;
        [SerializeField]
        private RectTransform rewardsContainer = null;
        [SerializeField]
        private Button addRewardButton = null;
        [SerializeField]
        private RewardEditorPanel rewardEditorPanelGO = null;
        [SerializeField]
        private Toggle optionalToggle = null;
        
        public override void setObject(IScenarioGoal goal) {
            base.setObject(goal);

            nameLabel.text = goal.editorName;

            // Goals that cannot be mandatory are shown as optional with the toggle locked,
            // whatever isOptional holds.
            if (goal.canBeMandatory) {
                optionalToggle.isOn = goal.isOptional;
            }
            else {
                optionalToggle.isOn = true;
                optionalToggle.interactable = false;
            }

            List<UIEntry<IEditable>> editorList = new List<UIEntry<IEditable>>();
            goal.addEditorInstances(editorList);
            
            foreach (UIEntry<IEditable> editor in editorList) {
                // Passing false keeps each editor's local layout instead of its world position
                // when it is moved under the container.
                editor.transform.SetParent(editorContainer, false);
            }

            // Must be removed in unbind; otherwise the goal keeps calling into this panel after it
            // is rebound or destroyed.
            goal.OnRewardsChanged += reloadRewards;
            loadRewardTypes();
            reloadRewards();
        }
        protected override void unbind() {
            base.unbind();
            
            getObject().OnRewardsChanged -= reloadRewards;
        }
        
        private void loadRewardTypes() {
            List<String> names = new List<string>();

            foreach (IScenarioGoalReward reward in GameController.Instance.park.scenario.goals.getRewardTypes()) {
                names.Add(reward.editorName);
            }
            
            rewardTypesDropdown.ClearOptions();
            rewardTypesDropdown.AddOptions(names);
        }

        private void reloadRewards() {
            //clear current rewards from view
            foreach (RectTransform rewardUI in rewardsContainer) {
                // Destroy takes effect at the end of the frame, so the children stay in place
                // while this loop walks them.
                Destroy(rewardUI.gameObject);
            }

            //re add them
            List<IScenarioGoalReward> rewards = new List<IScenarioGoalReward>(getObject().rewards);
            // Sorted by editor name ignoring case, so the order does not depend on the order in
            // which rewards were added.
            rewards.Sort((IScenarioGoalReward l, IScenarioGoalReward r) =>
                String.Compare(l.editorName, r.editorName, StringComparison.InvariantCultureIgnoreCase));

            foreach (IScenarioGoalReward reward in rewards) {
                RewardEditorPanel panel = GameObject.Instantiate(rewardEditorPanelGO);
                // Set before setObject so the reward panel's delete can remove the reward from
                // this goal.
                panel.goal = getObject();
                panel.setObject(reward);
                panel.transform.SetParent(rewardsContainer, false);
            }
        }
        
        public void delete() {
            GameController.Instance.park.scenario.goals.removeGoal(getObject());
        }

        public void optionalChanged(bool newValue) {
            getObject().isOptional = newValue;
        }

        public void addReward() {
            IScenarioGoalReward[] rewardTypes = GameController.Instance.park.scenario.goals.getRewardTypes();

            // Guards against an empty dropdown or an index past the end of the reward types.
            if (rewardTypesDropdown.value >= 0 && rewardTypesDropdown.value < rewardTypes.Length) {
                // Creates a fresh instance of the chosen type through its parameterless
                // constructor; the entry in rewardTypes is used only for its type.
                IScenarioGoalReward reward = Activator.CreateInstance(rewardTypes[rewardTypesDropdown.value].GetType()) as IScenarioGoalReward;
                reward.setup();
                getObject().addReward(reward);
            }
        }
    }
}
