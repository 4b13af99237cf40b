/*
 * Row for one research team. It shows the team's status, current and last research, hire date, a
 * progress bar updated every frame, an aim dropdown and a budget slider. User changes to the aim
 * and budget are sent as commands. The team's own events write back to the controls without
 * raising their change callbacks, so those changes are not sent again as new commands. Each budget
 * slider step is worth 50, across 0 to 30 steps, so budgets run from 0 to 1500. Event handlers are
 * added in setObject and removed in unbind.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ResearchTeamEntry : UIEntry<ResearchTeam>
    {
    	
        [SerializeField]
        private TextMeshProUGUI statusLabel;
        
        [SerializeField]
        private TextMeshProUGUI budgetLabel;
        
        [SerializeField]
        private TextMeshProUGUI currentResearchLabel;
        
        [SerializeField]
        private TextMeshProUGUI nameLabel;

        [SerializeField]
        private Slider progressSlider;
        
        [SerializeField]
        private Slider budgetSlider;

        [SerializeField]
        private TMP_Dropdown researchAimDropdown;

        [SerializeField]
        private TextMeshProUGUI hiredSinceLabel;

        [SerializeField]
        private TextMeshProUGUI lastCompleted;

        [SerializeField]
        private Button fireButton;


        /// <summary>
        /// Dropdown index of the team's aim, in the order of the research controller's categories.
        /// </summary>
        private int researchIndex;
        
        

        void Awake()
        {
            List<string> aimList = new List<string>();
            // Options follow getCategories order, so a dropdown index equals a category position.
            foreach (ResearchCategory researchCategory in GameController.Instance.park.scenario.research.getCategories())
            {
                aimList.Add(researchCategory.name);
            }
            researchAimDropdown.AddOptions(aimList);

            budgetSlider.maxValue = 30;
            budgetSlider.minValue = 0;
            fireButton.gameObject.SetActive(false);
        }

        public override void setObject(ResearchTeam team)
        {
            base.setObject(team);
            // Stores the team's category position so updateFields can select it in the dropdown.
            researchIndex = GameController.Instance.park.scenario.research.getCategories().IndexOf(team.category);
            updateFields();
            team.onStatusUpdated += updateFields;
            team.onAimChanged += onAimChanged;
            team.onBudgetChanged += onBudgedChanged;
        }
        
        protected override void unbind()
        {
            base.unbind();
            getObject().onStatusUpdated -= updateFields;
            getObject().onAimChanged -= onAimChanged;
            getObject().onBudgetChanged -= onBudgedChanged;
        }
        
        private void Update()
        {
            updateProgress();
        }

        public void changeAim(int index)
        {
            CommandController.Instance.addCommand(new ResearchChangeTeamAimCommand(getObject(), index));
            // Updated immediately so a field refresh before the command runs keeps the chosen aim
            // selected.
            researchIndex = index;
        }

        public void budgetChanged(float budgetStep)
        {
            if (getObject() == null) return;
            // For example, slider step 4 gives a budget of 200, and step 0 gives 0, which shows as
            // Paused.
            float budget = budgetStep * 50f;
            if (budget <= 0)
            {
                budgetLabel.text = I18N.GetString("Paused");
            }
            else
            {
                budgetLabel.text = TextUtility.formatMoney(budget);
            }

            CommandController.Instance.addCommand(new ResearchChangeTeamBudgetCommand(getObject(), budget));
        }

        public void fire()
        {
            ConfirmationBubble.launch(fireButton.transform as RectTransform, removeTeam);
        }

        private void removeTeam()
        {
            CommandController.Instance.addCommand(new ResearchRemoveTeamCommand(getObject()));
        }
        
        private void updateProgress()
        {
            progressSlider.value = getObject().getProgress();
        }

        private void updateFields()
        {
            // Shows "-" when there is no research item or the team is at stage 0.
            currentResearchLabel.text = getObject().researchItem == null || getObject().getStageIndex() == 0 ? "-" : getObject().researchItem.name;
            lastCompleted.text = getObject().previousResearchItem == null
                ? "-"
                : getObject().previousResearchItem.name + " (" +
                  TextUtility.formatDate(getObject().previousResearchCompletionTime) + ")";
            hiredSinceLabel.text = TextUtility.formatDate(getObject().hiredTime);
            researchAimDropdown.SetValueWithoutNotify(researchIndex);
            statusLabel.text = getObject().getStatus();
            nameLabel.text = getObject().getName();
            budgetLabel.text = TextUtility.formatMoney(getObject().getBudget());
            // Converts back to slider steps: a budget of 200 sets the slider to 4. Unlike
            // onBudgedChanged, this goes through the value setter, which raises the slider's
            // change callback when the value differs.
            budgetSlider.value = getObject().getBudget() / 50;
        }

        private void onAimChanged(ResearchCategoryType categoryType)
        {
            // Counts categories until the type matches. If none matches, index ends equal to the
            // number of categories.
            int index = 0;
            foreach (ResearchCategory researchCategory in GameController.Instance.park.scenario.research.getCategories())
            {
                if (researchCategory.categoryType == categoryType) break;
                index++;
            }

            researchIndex = index;
            researchAimDropdown.SetValueWithoutNotify(researchIndex);
        }

        private void onBudgedChanged(float budget)
        {
            budgetLabel.text = TextUtility.formatMoney(budget);
            // SetValueWithoutNotify keeps budgetChanged from firing and queuing another command.
            budgetSlider.SetValueWithoutNotify(budget / 50f);
        }
    }
}
