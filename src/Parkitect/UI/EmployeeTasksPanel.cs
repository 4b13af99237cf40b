/*
 * Tasks tab for an employee. It embeds the employee's own tasks panel and passes the employee to
 * every info tab inside it, or hides the tab button when there is no such panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class EmployeeTasksPanel : ObjectInfoTab<Employee>
    {
        [SerializeField] private Button tasksTabButton;
        [SerializeField] private RectTransform content;

        public override void setObject(Employee employee)
        {
            base.setObject(employee);

            var tasksUI = employee.getTasksUIPanel();
            if (tasksUI != null)
            {
                tasksUI.transform.SetParent(content, false);
                // true includes inactive children, so task sub-panels that start hidden still
                // receive the employee.
                foreach (var info in tasksUI.GetComponentsInChildren<ObjectInfoTab<Employee>>(true))
                {
                    info.setObject(employee);
                }
            }
            else
            {
                // Employees without a tasks panel get no tasks tab at all.
                tasksTabButton.gameObject.SetActive(false);
            }
        }
    }
}
