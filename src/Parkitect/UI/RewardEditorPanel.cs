/*
 * Shows one reward of a goal with its name and its own editor widgets, and removes it from that
 * goal on delete.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Parkitect.UI {
    public class RewardEditorPanel : UIEntry<IScenarioGoalReward> {
        [SerializeField]
        private TextMeshProUGUI nameLabel = null;
        [SerializeField]
        private RectTransform editorContainer = null;

        /// <summary>
        /// Must be set before delete is called; GoalEditorPanel assigns it before setObject.
        /// </summary>
        public IScenarioGoal goal;

        public override void setObject(IScenarioGoalReward reward) {
            base.setObject(reward);

            nameLabel.text = reward.editorName;
            
            List<UIEntry<IEditable>> editorList = new List<UIEntry<IEditable>>();
            reward.addEditorInstances(editorList);
            
            foreach (UIEntry<IEditable> editor in editorList) {
                editor.transform.SetParent(editorContainer, false);
            }
        }
        
        public void delete() {
            goal.removeReward(getObject());
        }
    }
}
