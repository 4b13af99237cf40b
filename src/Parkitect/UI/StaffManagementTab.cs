/*
 * Lists every park employee, of any type, as one EmployeeEntry while the tab is shown. Enabling
 * rebuilds the list and subscribes to employee added and removed events; disabling unsubscribes
 * unless the game is quitting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class StaffManagementTab : MonoBehaviour
    {
        [SerializeField]
        private Transform employeesContentPanel;

        private void OnEnable()
        {
            updateEmployeeList();

            // add listeners

            EventManager.Instance.OnEmployeeAdded += addEmployeeEntry;
            // A new employee appends one entry, while a removal rebuilds the whole list.
            EventManager.Instance.OnEmployeeRemoved += onEmployeeRemoved;
        }

        private void OnDisable()
        {
            if (GameController.Instance.isQuittingGame) return;

            // remove listeners

            EventManager.Instance.OnEmployeeAdded -= addEmployeeEntry;
            EventManager.Instance.OnEmployeeRemoved -= onEmployeeRemoved;
        }

        private void updateEmployeeList()
        {
            // clean up stuff from last time we were showing

            foreach (Transform entry in employeesContentPanel)
                Destroy(entry.gameObject);

            // add entry for each existing employee
            foreach (Employee employee in GameController.Instance.park.getEmployees())
                addEmployeeEntry(employee);
        }

        private void addEmployeeEntry(Employee employee)
        {
            // The entry is bound with setObject before it is parented; false keeps its local
            // layout values.
            var employeeEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.employeeEntryGO);
            employeeEntry.setObject(employee);

            employeeEntry.transform.SetParent(employeesContentPanel, false);
        }

        private void onEmployeeRemoved(Employee employee)
        {
            updateEmployeeList();
        }
    }
}
