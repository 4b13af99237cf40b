/*
 * Toggle that starts or stops an employee's training. Player clicks are checked for a reachable
 * free training room and then sent as a command. The toggle follows the employee's training flag
 * through an event that is bound while enabled. A hover tooltip shows the duration and cost of the
 * next level.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class EmployeeTrainingToggle: MonoBehaviour
    {
        private Toggle toggle;
        private Employee employee;

        private void Awake()
        {
            // The Toggle must sit on the same GameObject as this component.
            toggle = GetComponent<Toggle>();
        }

        public void setEmployee(Employee employee)
        {
            unbind();

            this.employee = employee;

            // Binding here, and again in OnEnable, relies on the employee field surviving
            // OnDisable so that a re-enabled toggle listens again.
            bind();
            updateIsTrainingUI();
        }

        private void OnEnable()
        {
            bind();
        }

        private void OnDisable()
        {
            unbind();
        }

        private void bind()
        {
            if (employee != null)
            {
                employee.OnIsTrainingChanged.mainThreadEvent += updateIsTrainingUI;
            }
        }

        private void unbind()
        {
            if (employee != null)
            {
                employee.OnIsTrainingChanged.mainThreadEvent -= updateIsTrainingUI;
            }
        }

        public void onTrainingChanged(bool value)
        {
            // Drops clicks that match the current state, including the false that follows the
            // reset to off below.
            if (value == employee.isTraining)
                return;

            if (value)
            {
                // Only starting training needs a room; stopping is always allowed.
                if(employee.getReachableUnoccupiedTrainingRoom() == null)
                {
                    ErrorMessageController.showErrorMessage(I18N.GetString("There are no training rooms nearby that can be reached or they are all fully occupied."));
                    // Resetting the toggle calls this method again with false, which equals
                    // isTraining and returns at the first check.
                    toggle.isOn = false;
                    return;
                }
            }

            var commandController = CommandController.Instance;
            commandController.addCommand(new EmployeeChangeTrainingCommand(employee, value), null, true);
        }

        private void updateIsTrainingUI()
        {
            //prevent infinite loop (violating UI/logic layer separation)
            var onValueChanged = toggle.onValueChanged;
            toggle.onValueChanged = new Toggle.ToggleEvent();

            toggle.isOn = employee.isTraining;

            // The original listeners are put back right after the silent update, so player clicks
            // still reach onTrainingChanged.
            toggle.onValueChanged = onValueChanged;
            
            // A fully trained employee's toggle is greyed out.
            toggle.interactable = employee.experienceLevel < employee.getMaxExperienceLevel();
        }

        public void triggerTrainingTooltip()
        {
            if (employee.experienceLevel >= employee.getMaxExperienceLevel())
            {
                UITooltipController.Instance.showTooltip(
                    I18N.GetString("Training"));
            }
            else
            {
                float trainingUnitsRequired = employee.calculateTrainingUnitsRequiredForNextLevel();
                // With 2 training units required, time is 600 and cost is 150.
                int time = Mathf.RoundToInt(trainingUnitsRequired * 300f);
                float cost = trainingUnitsRequired * 75f;

                string text = I18N.GetString("Train to level {0}", employee.experienceLevel + 1) + "\n\n" +
                              I18N.GetString("Duration: {0}", TextUtility.formatTime(time)) + "\n" +
                              I18N.GetString("Costs: {0}", TextUtility.formatMoney(cost));

                UITooltipController.Instance.showTooltip(text);
            }
        }
    }
}
