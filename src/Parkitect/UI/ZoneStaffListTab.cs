/*
 * Lists the employees assigned to a zone while the tab is shown, and attaches an InfoPip marker to
 * each of them in the world. onShow rebuilds the list, creates missing pips and subscribes to
 * assignment and removal events. onHide destroys every pip and unsubscribes. The pips dictionary
 * holds one pip per marked employee and is the record used to tell whether a marker exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
	public class ZoneStaffListTab : ObjectInfoTab<Zone>
	{
		[SerializeField] private UIListPanel employeeListPanel;

		private Zone                        zone;
        private Dictionary<Employee, InfoPip> pips = new Dictionary<Employee, InfoPip>();
	
		public override void setObject(Zone zone)
		{
			base.setObject(zone);
			employeeListPanel.setEntryUIGO(UIAssetManager.Instance.employeeEntryGO);
			this.zone = zone;
		}
		
		protected override void onShow()
		{
			base.onShow();

			updateEmployeeList();

			EventManager.Instance.OnEmployeeAssignedToZone += onEmployeeAssignedToZone;
			EventManager.Instance.OnEmployeeRemoved        += onEmployeeRemoved;
		}

		void updateEmployeeList()
		{
			employeeListPanel.clear();

            bool anythingSpawned = false;
            foreach (Employee employee in GameController.Instance.park.getEmployees())
			{
				if (employee.assignedToZone == zone)
				{
                    // The |= keeps the flag true once any pip is created, so the spawn sound plays
                    // once per rebuild, not once per employee.
                    anythingSpawned |= markEmployee(employee);
					employeeListPanel.addEntry(employee);
				}
            }
            if (anythingSpawned)
            {
                SoundAssetManager.Instance.uiWorkerIconsIn.play2D();
            }
		}

		protected override void onHide()
		{
			base.onHide();

            bool anythingUnspawned = false;
            foreach (Employee employee in GameController.Instance.park.getEmployees())
			{
                anythingUnspawned |= unmarkEmployee(employee);
            }
            if (anythingUnspawned)
            {
                SoundAssetManager.Instance.uiWorkerIconsOut.play2D();
            }

            EventManager.Instance.OnEmployeeAssignedToZone -= onEmployeeAssignedToZone;
			EventManager.Instance.OnEmployeeRemoved        -= onEmployeeRemoved;
		}

		void onEmployeeAssignedToZone(Employee employee, Zone zone)
		{
			// A match only adds the list entry without a pip; an assignment to any other zone only
			// removes a pip, if one exists.
			if (zone == this.zone)
			{
				employeeListPanel.addEntry(employee);
			}
			else
			{
                unmarkEmployee(employee);
            }
		}

		void onEmployeeRemoved(Employee employee)
		{
			unmarkEmployee(employee);
			employeeListPanel.removeEntry(employee);
		}

        private bool markEmployee(Employee employee)
        {
            // The ContainsKey guard stops a second pip for the same employee, and only employees
            // still assigned to this zone get one.
            if (employee.assignedToZone == getObject() && !pips.ContainsKey(employee))
            {
                InfoPip pip = Instantiate(AssetManager.Instance.employeeTypePips[employee.getPrefabType()]);
                // The handler forwards the return value of onOpenInfoWindow as the click result.
                pip.OnClicked += delegate
                {
                    return employee.onOpenInfoWindow();
                };
                pip.target = employee.transform;
                pips.Add(employee, pip);
                return true;
            }
            return false;
        }

        private bool unmarkEmployee(Employee employee)
        {
            if (pips.ContainsKey(employee))
            {
                pips[employee].Kill();
                pips.Remove(employee);
                return true;
            }
            return false;
        }
    }
}
