/*
 * Sets whether a mechanic maintains rides. The mechanic is looked up as a Mechanic by object ID,
 * and if it is not found the command is dropped with a warning.
 */
using UnityEngine;

public class MechanicChangeMaintainRidesCommand : OrderedCommand
{
    [SerializeField]
    private uint employeeID;

    [SerializeField]
    private bool maintainRides;

    public MechanicChangeMaintainRidesCommand()
    {
    }

    public MechanicChangeMaintainRidesCommand(Employee employee, bool maintainRides)
    {
        this.employeeID = employee.objectID;
        this.maintainRides = maintainRides;
    }

    public override void run()
    {
        Mechanic employee = GameController.Instance.getSerializedObject<Mechanic>(this.employeeID);
        if (employee == null)
        {
            Debug.LogWarning("Dropped change employee task command. Employee with objectID " + this.employeeID + " not found");
            return;
        }

        employee.setMaintainRides(this.maintainRides);
    }
}
