/*
 * Sets whether a mechanic repairs rides. The mechanic is looked up by object ID, and if it is not
 * found the command is dropped with a warning.
 */
using UnityEngine;

public class MechanicChangeRepairRidesCommand : OrderedCommand
{
    [SerializeField]
    private uint employeeID;

    [SerializeField]
    private bool repairRides;

    public MechanicChangeRepairRidesCommand()
    {
    }

    public MechanicChangeRepairRidesCommand(Employee employee, bool repairRides)
    {
        this.employeeID = employee.objectID;
        this.repairRides = repairRides;
    }

    public override void run()
    {
        Mechanic employee = GameController.Instance.getSerializedObject<Mechanic>(this.employeeID);
        if (employee == null)
        {
            Debug.LogWarning("Dropped change employee task command. Employee with objectID " + this.employeeID + " not found");
            return;
        }

        employee.setRepairRides(this.repairRides);
    }
}
