/*
 * Employee tab of the person info window. setObject attaches the employee's own settings panel,
 * shows or hides the training, experience, pick-up, fire and zone controls according to the
 * employee, and subscribes to task and zone changes to refresh the info text and the zone summary.
 * Those subscriptions are removed in onWindowClose. Zone assignment and firing go through
 * CommandController as commands rather than changing the employee directly.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    
    public class EmployeeInfoTab : PersonInfoTab<Employee>
    {
        [SerializeField] private RectTransform employeeSettingsContent;
        [SerializeField] private TMP_Dropdown costumeSelectionDropdown;
        [SerializeField] private ZoneSelectionDropdown zoneSelectionDropdown;
        [SerializeField] private TextMeshProUGUI zoneContentText;
        [SerializeField] private TextMeshProUGUI infoText;
        [SerializeField] private EmployeeExperienceLevelBar employeeExperienceLevelBar;
        [SerializeField] private EmployeeTrainingToggle trainingToggle;
        [SerializeField] private Button pickUpButton;
        [SerializeField] private Button fireButton;

        public override void setObject(Employee employee)
        {
            base.setObject(employee);

            var settingsUI = employee.getSettingsUIPanel();
            if (settingsUI != null)
            {
                // worldPositionStays false makes the panel keep its local layout inside the
                // content area.
                settingsUI.transform.SetParent(employeeSettingsContent, false);
            }

            // The costume dropdown is always hidden here, whatever costumes the employee has.
            costumeSelectionDropdown.gameObject.SetActive(false);

            // Employees whose maximum level is 0 or less cannot be trained, so both the training
            // toggle and the experience bar are hidden.
            if (employee.getMaxExperienceLevel() <= 0)
            {
                trainingToggle.gameObject.SetActive(false);
                employeeExperienceLevelBar.gameObject.SetActive(false);
            }
            else
            {
                trainingToggle.gameObject.SetActive(true);
                trainingToggle.setEmployee(employee);
                employeeExperienceLevelBar.gameObject.SetActive(true);
                employeeExperienceLevelBar.setEmployee(employee);
            }

            pickUpButton.gameObject.SetActive(employee.canBePickedUp);
            fireButton.gameObject.SetActive(employee.canBeFired);
            zoneSelectionDropdown.gameObject.SetActive(employee.canAssignZone);

            // Fills the UI once before subscribing, so the tab is correct before any change event
            // arrives.
            updateAssignedZoneUI();
            updateInfoTextUI();
            
            // Each call adds these handlers, and only onWindowClose removes them.
            employee.OnCompletedTasksStatChanged.mainThreadEvent += updateInfoTextUI;
            employee.OnAssignedToZoneChanged.mainThreadEvent += updateAssignedZoneUI;
        }

        public void setAssignedZone(Zone zone)
        {
            // Choosing the zone the employee already has issues no command.
            if (getObject().assignedToZone == zone) return;

            var commandController = CommandController.Instance;
            // The zone is sent as its index in the park's zone list, not as a reference.
            commandController.addCommand(new EmployeeAssignToZoneCommand(getObject(), GameController.Instance.park.getZones().IndexOf(zone)), null, true);
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);
            
            getObject().OnCompletedTasksStatChanged.mainThreadEvent -= updateInfoTextUI;
            getObject().OnAssignedToZoneChanged.mainThreadEvent -= updateAssignedZoneUI;
        }

        private void updateZoneContentsTextUI()
        {
            var zone = getObject().assignedToZone;
            // Hidden first, so the text stays hidden when there is no zone and for employee types
            // other than Mechanic and Handyman.
            zoneContentText.gameObject.SetActive(false);
            if (zone == null)
                return;

            var builder = new StringBuilder();

            // Mechanics list the attractions whose exit lies in the zone; handymen list the shops
            // in the zone.
            if (getObject() is Mechanic)
            {
                var attractions = zone.getAttractionsWithExitInZone();
                foreach (var attraction in attractions)
                {
                    // A separator goes before every name except the first, giving "A, B, C".
                    if (builder.Length > 0)
                        builder.Append(", ");
                    builder.Append(attraction.getCustomizedColorizedName());
                }

                zoneContentText.gameObject.SetActive(true);
            }
            else if (getObject() is Handyman)
            {
                var productShops = zone.getProductShopsInZone();
                foreach (var productShop in productShops)
                {
                    if (builder.Length > 0)
                        builder.Append(", ");
                    builder.Append(productShop.getCustomizedColorizedName());
                }

                zoneContentText.gameObject.SetActive(true);
            }

            // An empty zone reads "Zone contains: nothing" rather than an empty list.
            if (builder.Length == 0)
                builder.Append(I18N.GetString("nothing"));

            zoneContentText.text = I18N.GetString("Zone contains: {0}", builder);
        }

        private void updateInfoTextUI()
        {
            string text = I18N.GetString("Hired: {0}", TextUtility.formatDate(getObject().spawnedAtTime));
            text += "\n" + getObject().getCompletedTasksString();
            infoText.text = text;
        }

        private void updateAssignedZoneUI()
        {
            zoneSelectionDropdown.setSelectedZone(getObject().assignedToZone);
            updateZoneContentsTextUI();
        }

        public void fire(RectTransform buttonRectTransform)
        {
            // The fire command is only queued once the player confirms in the bubble anchored to
            // the button.
            ConfirmationBubble.launch(buttonRectTransform, delegate()
            {
                var commandController = CommandController.Instance;
                commandController.addCommand(new EmployeeFireCommand(getObject()), null,
                    true);
            });
        }

        public void onCostumeChanged(int index)
        {
            // The dropdown index is used directly as an index into the employee's costumes, so
            // their orders must match.
            var costume = getObject().costumes[index];
            getObject().applyCostume(costume);
        }
    }
}
