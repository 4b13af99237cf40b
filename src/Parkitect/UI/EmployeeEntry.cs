/*
 * Binds one employee to a list row. It shows or hides the training, experience, pick-up, fire and
 * zone controls according to the employee's own flags. The zone dropdown is kept in sync through
 * the employee's zone-changed event, which setObject subscribes to and unbind removes. Firing and
 * zone assignment are not applied directly but queued as commands on CommandController, and firing
 * first asks for confirmation in a bubble anchored to the clicked button.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class EmployeeEntry : PersonEntry<Employee>
    {
        [SerializeField]
        private ZoneSelectionDropdown zoneSelectionDropdown;

        [SerializeField]
        private EmployeeExperienceLevelBar employeeExperienceLevelBar;

        [SerializeField]
        private EmployeeTrainingToggle employeeTrainingToggle;

        [SerializeField]
        private Button pickUpButton;
        
        [SerializeField]
        private Button fireButton;

        public enum Sort
        {
            ALPHABETICAL,
            ZONE
        }

        private Sort sort;

        public override void setObject(Employee employee)
        {
            base.setObject(employee);

	        updateAssignedZoneUI();

            // An employee whose maximum experience level is zero or less gets neither the training
            // toggle nor the experience bar; otherwise both are shown and bound to this employee.
            if (employee.getMaxExperienceLevel() <= 0)
            {
                employeeTrainingToggle.gameObject.SetActive(false);
                employeeExperienceLevelBar.gameObject.SetActive(false);
            }
            else
            {
                employeeTrainingToggle.gameObject.SetActive(true);
                employeeTrainingToggle.setEmployee(employee);

                employeeExperienceLevelBar.gameObject.SetActive(true);
                employeeExperienceLevelBar.setEmployee(employee);
            }
            
            pickUpButton.gameObject.SetActive(employee.canBePickedUp);

            fireButton.gameObject.SetActive(employee.canBeFired);

            zoneSelectionDropdown.gameObject.SetActive(employee.canAssignZone);
	        
	        // unbind removes this handler again; without that removal, an earlier employee's zone
	        // changes would keep rewriting this row's dropdown.
	        getObject().OnAssignedToZoneChanged.mainThreadEvent += updateAssignedZoneUI;
        }

	    protected override void unbind()
	    {
		    base.unbind();
		    
		    getObject().OnAssignedToZoneChanged.mainThreadEvent -= updateAssignedZoneUI;
	    }

        public void fire(RectTransform buttonRectTransform)
        {
            ConfirmationBubble.launch(buttonRectTransform, () => {
                CommandController.Instance.addCommand(new EmployeeFireCommand(getObject()));
            });
        }

        private void updateAssignedZoneUI()
        {
            // Does nothing when no dropdown is wired to this row.
            if(zoneSelectionDropdown != null)
                zoneSelectionDropdown.setSelectedZone(getObject().assignedToZone);
        }

        public void setAssignedZone(Zone zone)
        {
	        // Choosing the zone that is already assigned queues nothing. The command carries the
	        // zone's index in the park's zone list rather than the zone itself, so a zone missing
	        // from that list gives IndexOf's -1.
	        if (getObject().assignedToZone == zone)
		        return;
	        
			CommandController.Instance.addCommand(new EmployeeAssignToZoneCommand(
				getObject(),
				GameController.Instance.park.getZones().IndexOf(zone)
			));
        }

        public void setSort(Sort sort)
        {
            if (this.sort == sort) return;

            this.sort = sort;
        }
    }
}
