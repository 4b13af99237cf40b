/*
 * Drives a hiring tab for one employee type T. It lists the current employees of that type, shows
 * the monthly wage and the total for those employed, lets the player pick a costume and its
 * colors, and hires through a queued command. Awake resolves the list panel and the prefab named
 * by getEmployeePrefab; it must run before OnEnable, which already reads that prefab's wage. Start
 * builds the costume dropdown and the color picker. While enabled, the tab follows employee added
 * and removed events and keeps a clickable pip over each employee of type T; disabling removes the
 * pips and the listeners.
 */
using System.Collections;
using System.Collections.Generic;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// T is the filter for everything the tab shows: each list walk, count and pip check tests `is
    /// T`.
    /// </summary>
    public abstract class EmployeeManagementTab<T> : MonoBehaviour where T : Employee
    {
        [SerializeField]
        private Transform contentPanel;

        [SerializeField]
        private TMP_Dropdown costumeSelectionDropdown;

        [SerializeField]
        private ColorPickerButton colorPickerButton;

        [SerializeField]
        private TMP_Text wageText;

        [SerializeField]
        private Button hireButton;

        [SerializeField]
        private TMP_Text currentlyEmployedText;

        private UIListPanel employeeListPanel;

        /// <summary>
        /// Prefab of this tab's employee type, loaded once in Awake; its wage and costumes feed the
        /// texts and the dropdown, and its prefab type tags color commands.
        /// </summary>
        private Employee employeeGO;
        
        /// <summary>
        /// Static, so the chosen costume index per employee type is shared by all tab instances and
        /// survives a tab being recreated. The key is the prefab's runtime type; a type missing
        /// here makes Start's lookup throw when the dropdown is shown, while onCostumeChanged's
        /// indexer assignment would add it.
        /// </summary>
        private static readonly Dictionary<System.Type, int> selectedCostumes = new Dictionary<System.Type, int>
        {
            { typeof(Janitor), 0 },
            { typeof(Handyman), 0 },
            { typeof(Mechanic), 0 },
            { typeof(Security), 0 },
            { typeof(Entertainer), 0 },
        };
        
        /// <summary>
        /// One pip per marked employee; whether a key is present is what markEmployee and
        /// unmarkEmployee test to avoid duplicate or orphaned pips.
        /// </summary>
        private Dictionary<Employee, InfoPip> pips = new Dictionary<Employee, InfoPip>();

        /// <summary>
        /// Tooltip component that exists on the hire button only while the park has no spawn point.
        /// </summary>
        private UITooltip needSpawnTooltip;

        protected abstract Prefabs getEmployeePrefab();

        void Awake()
        {
            employeeListPanel = contentPanel.GetComponent<UIListPanel>();

            employeeListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.employeeEntryGO);

            employeeGO = ScriptableSingleton<AssetManager>.Instance.getPrefab<Employee>(getEmployeePrefab());
        }

        void Start()
        {
            wageText.text = I18N.GetString("{0}/month", TextUtility.formatPrice(employeeGO.wage));

            // With a single costume there is nothing to choose, so the dropdown is hidden and the
            // colors come from costume 0, which requires the prefab to have at least one costume.
            if (employeeGO.costumes.Length > 1)
            {
                costumeSelectionDropdown.gameObject.SetActive(true);

                costumeSelectionDropdown.ClearOptions();

                for (int i = 0; i < employeeGO.costumes.Length; i++)
                {
                    TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(I18N.GetString(employeeGO.costumes[i].costumeName));
                    option.image = employeeGO.costumes[i].customeSprite;
                    costumeSelectionDropdown.options.Add(option);
                }

                // Restores the last index chosen for this type, then loads that costume's colors
                // before refreshing the caption.
                costumeSelectionDropdown.value = selectedCostumes[employeeGO.GetType()];

                updateColorPickerForCostume(employeeGO.costumes[costumeSelectionDropdown.value]);

                costumeSelectionDropdown.RefreshShownValue();
            }
            else
            {
                costumeSelectionDropdown.gameObject.SetActive(false);
                updateColorPickerForCostume(employeeGO.costumes[0]);
            }

            // Subscribed once in Start rather than in OnEnable, so it stays attached while the tab
            // is hidden.
            colorPickerButton.OnColorChanged += onEmployeeColorsChanged;
        }

        void OnEnable()
        {
            // markEmployees reports whether any new pip was created, so the sound plays only when
            // icons actually appear.
            if (markEmployees())
                ScriptableSingleton<SoundAssetManager>.Instance.uiWorkerIconsIn.play2D();

            updateEmployeeList();
            updateEmployeeCountUI();

            // Hiring needs a spawn point. The tooltip is added once and reused, and it is
            // destroyed once spawns exist again.
            if (GameController.Instance.park.getSpawns().Count > 0)
            {
                hireButton.interactable = true;

                if (needSpawnTooltip != null)
                {
                    Destroy(needSpawnTooltip);
                    needSpawnTooltip = null;
                }
            }
            else
            {
                hireButton.interactable = false;
                if (needSpawnTooltip == null)
                    needSpawnTooltip = hireButton.gameObject.AddComponent<UITooltip>();
                needSpawnTooltip.text = I18N.GetString(
                    "You need at least 1 spawn point before you can hire an employee.");
            }

            EventManager.Instance.OnEmployeeAdded += onEmployeeAdded;
            EventManager.Instance.OnEmployeeRemoved += onEmployeeRemoved;
        }

        void OnDisable()
        {
            // While the game is quitting, pips and listeners are left as they are.
            if (GameController.Instance.isQuittingGame)
                return;

            if (unmarkEmployees())
                ScriptableSingleton<SoundAssetManager>.Instance.uiWorkerIconsOut.play2D();

            EventManager.Instance.OnEmployeeAdded -= onEmployeeAdded;
            EventManager.Instance.OnEmployeeRemoved -= onEmployeeRemoved;
        }

        private void updateEmployeeList()
        {
            employeeListPanel.clear();

            IList<Employee> employees = GameController.Instance.park.getEmployees();
            // Rebuilds the whole list, walking backwards so entries are added in reverse park-list
            // order.
            for (int i = employees.Count - 1; i >= 0; --i)
            {
                addEmployeeEntry(employees[i]);
            }
        }

        private void addEmployeeEntry(Employee employee)
        {
            // Employees of other types are skipped, so each tab lists and marks only its own T.
            if (!(employee is T)) return;

            employeeListPanel.addEntry(employee);
            markEmployee(employee);
        }

        private void onEmployeeAdded(Employee employee)
        {
            // An addition rebuilds the entire list instead of inserting one entry; markEmployee's
            // key check keeps existing pips from being duplicated.
            updateEmployeeList();
            updateEmployeeCountUI();
        }

        private void onEmployeeRemoved(Employee employee)
        {
            // A removal is incremental: only this employee's pip and entry go away.
            unmarkEmployee(employee);

            employeeListPanel.removeEntry(employee);

            updateEmployeeCountUI();
        }

        private void updateEmployeeCountUI()
        {
            int count = 0;
            IList<Employee> employees = GameController.Instance.park.getEmployees();
            for (int i = employees.Count - 1; i >= 0; --i)
            {
                if (employees[i] is T) count++;
            }

            // For example, 3 matching employees at a wage of 100 show a count of 3 and a formatted
            // 300 per month.
            currentlyEmployedText.text = I18N.GetString("Currently employed: {0}, {1}/month", count, TextUtility.formatPrice(employeeGO.wage * count));
        }

        private void onEmployeeColorsChanged(int index)
        {
            // Sends the picker's whole current palette, not just the changed index, tagged with
            // the prefab type and the selected costume index.
            Color[] colors = new Color[colorPickerButton.length];
            colorPickerButton.copyColorsTo(colors);
            CommandController.Instance.addCommand(new EmployeeChangeColorCommand(
                employeeGO.getPrefabType(),
                costumeSelectionDropdown.value,
                colors));
        }

        private void updateColorPickerForCostume(EmployeeCostume costume)
        {
            // Costumes without custom colors hide the picker. Otherwise the defaults are cloned so
            // the prefab's array is never changed, then overwritten by any colors the park stored
            // under the costume's reference name; stored colors beyond the default count are
            // ignored. For example, 3 defaults and 2 stored colors give stored, stored, default.
            if (costume.customColors.Length != 0)
            {
                Color[] colors = (Color[])costume.customColors.Clone();
                string costumeName = costume.getReferenceName();
                if (GameController.Instance.park.employeeCostumeNameColorAssoc.ContainsKey(costumeName))
                {
                    Color[] parkColors = GameController.Instance.park.employeeCostumeNameColorAssoc[costumeName];

                    for (int i = 0; i < parkColors.Length; i++)
                    {
                        if (i >= colors.Length)
                            break;

                        colors[i] = parkColors[i];
                    }
                }

                colorPickerButton.gameObject.SetActive(true);
                colorPickerButton.setPalette(colors, -1);
            }
            else
                colorPickerButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called by the dropdown; records the choice for this type so Start restores it next time.
        /// </summary>
        public void onCostumeChanged(int index)
        {
            selectedCostumes[employeeGO.GetType()] = index;
            updateColorPickerForCostume(employeeGO.costumes[index]);
        }

        public void hire()
        {
            // The dropdown's value is sent as the costume index even when the dropdown is hidden
            // for single-costume types.
            CommandController.Instance.addCommand(new EmployeeHireCommand(getEmployeePrefab(), costumeSelectionDropdown.value));
            ScriptableSingleton<SoundAssetManager>.Instance.uiHire.play2D();
        }

        private bool markEmployees()
        {
            bool returnValue = false;
            foreach (var employee in GameController.Instance.park.getEmployees())
            {
                // `|=` rather than `||`, so every employee is still visited after one returns
                // true.
                returnValue |= markEmployee(employee);
            }

            return returnValue;
        }

        private bool unmarkEmployees()
        {
            bool returnValue = false;

            foreach (var employee in GameController.Instance.park.getEmployees())
            {
                returnValue |= unmarkEmployee(employee);
            }

            return returnValue;
        }

        private bool markEmployee(Employee employee)
        {
            // Returns false for other types or for employees already marked, so repeated calls do
            // not add pips. The pip prefab is chosen by the employee's prefab type.
            if (!(employee is T) || pips.ContainsKey(employee)) return false;

            var pip = Instantiate(ScriptableSingleton<AssetManager>.Instance.employeeTypePips[employee.getPrefabType()]);
            // Clicking the pip opens the employee's info window, and the pip tracks the employee's
            // transform.
            pip.OnClicked += delegate { return employee.onOpenInfoWindow(); };
            pip.target = employee.transform;

            pips.Add(employee, pip);
            return true;
        }

        private bool unmarkEmployee(Employee employee)
        {
            if (!(employee is T) || !pips.ContainsKey(employee)) return false;

            // The pip is killed before its key is removed so the dictionary never loses track of a
            // live pip.
            pips[employee].Kill();
            pips.Remove(employee);

            return true;
        }
    }

    /// <summary>
    /// Concrete tabs only supply the prefab; T and the prefab must describe the same employee type
    /// for the counts and pips to agree.
    /// </summary>
    public class EntertainerManagementTab : EmployeeManagementTab<Entertainer>
    {
        protected override Prefabs getEmployeePrefab()
        {
            return Prefabs.Entertainer;
        }
    }

    public class HandymanManagementTab : EmployeeManagementTab<Handyman>
    {
        protected override Prefabs getEmployeePrefab()
        {
            return Prefabs.Handyman;
        }
    }

    public class JanitorManagementTab : EmployeeManagementTab<Janitor>
    {
        protected override Prefabs getEmployeePrefab()
        {
            return Prefabs.Janitor;
        }
    }
}
