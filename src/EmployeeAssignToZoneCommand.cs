/*
 * Assigns an employee to a park zone, chosen by its index in the park's zone list. Any negative
 * index unassigns the employee by passing a null zone.
 */
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// This command is also used to unassign an employee from a zone when the zoneIndex is -1.
/// </summary>
public class EmployeeAssignToZoneCommand : OrderedCommand
{
	[SerializeField]
	private uint employeeID;
	
	[SerializeField]
	private int zoneIndex;

	public EmployeeAssignToZoneCommand()
	{
		
	}
	
	public EmployeeAssignToZoneCommand(Employee employee, int zoneIndex)
	{
		this.employeeID = employee.objectID;
		this.zoneIndex = zoneIndex;
	}

	public override void run()
	{
		Zone zone = null;
		// A negative index skips the lookup, so zone stays null and the employee is unassigned.
		if (this.zoneIndex >= 0)
		{
			ReadOnlyCollection<Zone> zones = GameController.Instance.park.getZones();
			
			// An index past the end, such as 3 when there are 3 zones, leaves zone null and is
			// caught by the check below.
			if (zones.Count > this.zoneIndex)
			{
				zone = zones[this.zoneIndex];
			}
			
			if (zone == null)
			{
				Debug.LogWarning("Skipping assigning employee to zone index " + this.zoneIndex + " as zone at index could not be found");
				return;
			}
		}

		// The zone is checked first, so a bad index returns before the employee is looked up.
		Employee employee = GameController.Instance.getSerializedObject<Employee>(this.employeeID);
		if (employee == null)
		{
			Debug.LogWarning("Dropped assign employee zone command. Employee with objectID " + this.employeeID + " not found");
			return;
		}
		
		employee.setAssignedToZone(zone);
	}
}
