/*
 * Shows an employee's experience level as text and their progress toward the next level as a
 * slider. It refreshes whenever the employee's completed-tasks stat changes and stops listening
 * when it is disabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class EmployeeExperienceLevelBar : MonoBehaviour
    {
        [SerializeField] private Slider experienceSlider;
        [SerializeField] private TextMeshProUGUI experienceLevelText;

        private Employee employee;
        
        public void setEmployee(Employee employee)
        {
            unbind();

            this.employee = employee;

            employee.OnCompletedTasksStatChanged.mainThreadEvent += updateExperienceUI;
            updateExperienceUI();
        }

        private void OnDisable()
        {
            unbind();
        }

        private void unbind()
        {
            if (employee != null)
            {
                employee.OnCompletedTasksStatChanged.mainThreadEvent -= updateExperienceUI;
                // Clearing the employee means a second unbind, or a later setEmployee, does not
                // remove the handler twice.
                employee = null;
            }
        }

        private void updateExperienceUI()
        {
            // At or above the maximum level there is no next level, so the bar is shown full.
            if (employee.experienceLevel >= employee.getMaxExperienceLevel())
            {
                experienceSlider.value = 1.0f;
            }
            else
            {
                float value = employee.calculateExperienceLevel();
                // Only the fractional part is shown. For example, a calculated level of 2.3 gives
                // a slider value of 0.3.
                experienceSlider.value = value - Mathf.FloorToInt(value);
            }

            // Levels are displayed 1-based, so experienceLevel 0 reads as Level 1.
            experienceLevelText.text = I18N.GetString("Level {0}", employee.experienceLevel + 1);
        }
    }
}
