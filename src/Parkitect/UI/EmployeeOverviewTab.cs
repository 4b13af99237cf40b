/*
 * Keeps a list panel of employees up to date, following the same wiring as the attractions tab but
 * with two sort options, alphabetical and zone. Only employees whose
 * isVisibleInEmployeeOverviewPanel is true are listed, both in the rebuild and when added through
 * events. While the tab is enabled it also listens for zone assignments and re-sorts when the zone
 * order is active. sortEmployees handles the zone order itself and passes everything else to
 * UIListPanelDelegates.SortPeople.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class EmployeeOverviewTab : MonoBehaviour
    {
        [SerializeField]
        private Transform contentPanel;

        [SerializeField]
        private TMP_Dropdown sortDropdown;

        private UIListPanel employeeListPanel;
        
        /// <summary>
        /// Cast from the dropdown index, so the two options added in Awake must stay in the enum's
        /// numeric order.
        /// </summary>
        private EmployeeEntry.Sort sort;

        private void Awake()
        {
            employeeListPanel = contentPanel.GetComponent<UIListPanel>();
            employeeListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.employeeEntryGO);
            employeeListPanel.setSortMethod(sortEmployees);
            employeeListPanel.setUpdateViewAction(setEntrySort);
            employeeListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSerializedMonoBehaviour);

            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Alphabetical")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Zone")));
            sortDropdown.RefreshShownValue();
            sortDropdown.value = Settings.Instance.employeeSortOrder;
        }

        private void OnEnable()
        {
            updateEmployeeList();

            // Every subscription made here has a matching removal in OnDisable, except when the
            // game is quitting.
            EventManager.Instance.OnEmployeeAdded += addEmployeeEntry;
            EventManager.Instance.OnEmployeeRemoved += onEmployeeRemoved;
            EventManager.Instance.OnEmployeeAssignedToZone += onEmployeeAssignedToZone;
        }

        private void OnDisable()
        {
            if (GameController.Instance.isQuittingGame)
                return;

            EventManager.Instance.OnEmployeeAdded -= addEmployeeEntry;
            EventManager.Instance.OnEmployeeRemoved -= onEmployeeRemoved;
            EventManager.Instance.OnEmployeeAssignedToZone -= onEmployeeAssignedToZone;
        }

        private void updateEmployeeList()
        {
            employeeListPanel.clear();

            foreach (var employee in GameController.Instance.park.getEmployees())
            {
                // Only employees meant for this panel are listed in the rebuild; addEntry from the
                // add event applies the same filter.
                if (employee.isVisibleInEmployeeOverviewPanel()) 
                    addEmployeeEntry(employee);
            }
        }

        /// <summary>
        /// Only the zone order depends on assignedToZone, so other orders skip the refresh.
        /// </summary>
        private void onEmployeeAssignedToZone(Employee employee, Zone zone)
        {
            if (sort == EmployeeEntry.Sort.ZONE)
                employeeListPanel.refresh();
        }

        private void addEmployeeEntry(Employee employee)
        {
            // This check also guards employees arriving through OnEmployeeAdded, not only the
            // rebuild.
            if (!employee.isVisibleInEmployeeOverviewPanel())
                return;
            employeeListPanel.addEntry(employee);
        }

        private void onEmployeeRemoved(Employee employee)
        {
            employeeListPanel.removeEntry(employee);
        }

        /// <summary>
        /// Stored in Settings so Awake restores the same order; refresh re-sorts with the new
        /// value.
        /// </summary>
        public void onSortChanged(int index)
        {
            Settings.Instance.employeeSortOrder = index;
            sort = (EmployeeEntry.Sort) index;
            employeeListPanel.refresh();
        }

        private void setEntrySort(IUIListPanelEntry entryUI)
        {
            (entryUI as EmployeeEntry).setSort(sort);
        }
        
        /// <summary>
        /// Non-Employee arguments sort last, as in the other tabs. In zone order, employees with
        /// the same zone, including both unassigned, compare equal. When y has a zone the result is
        /// y's zone compared against x's, which is a reversed order; how a zone compares against a
        /// null one is left to Zone.CompareTo. When y has no zone and x has one, -1 puts x first,
        /// so unassigned employees end up at the bottom.
        /// </summary>
        public int sortEmployees(object x, object y)
        {
            Employee employeeX = x as Employee;
            if (employeeX == null)
            {
                return 1;
            }
            Employee employeeY = y as Employee;
            if (employeeY == null)
            {
                return -1;
            }
            
            if (sort == EmployeeEntry.Sort.ZONE)
            {
                if (employeeY.assignedToZone == employeeX.assignedToZone)
                {
                    return 0;
                }

                if (employeeY.assignedToZone != null)
                {
                    return employeeY.assignedToZone.CompareTo(employeeX.assignedToZone);
                }

                return -1;
            }

            // The raw arguments are passed on, not the cast employees, so SortPeople does its own
            // type handling.
            return UIListPanelDelegates.SortPeople(x, y);
        }
    }
}
