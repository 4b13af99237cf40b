/*
 * Sets whether a mechanic repairs vandalism. The mechanic is looked up as a Mechanic by object ID,
 * and if it is not found the command is dropped with a warning.
 */
using UnityEngine;

public class MechanicChangeRepairVandalismCommand : OrderedCommand
{
    [SerializeField]
    private uint employeeID;

    [SerializeField]
    private bool repairVandalism;

    public MechanicChangeRepairVandalismCommand()
    {
    }

    public MechanicChangeRepairVandalismCommand(Employee employee, bool repairVandalism)
    {
        this.employeeID = employee.objectID;
        this.repairVandalism = repairVandalism;
    }

    public override void run()
    {
        Mechanic employee = GameController.Instance.getSerializedObject<Mechanic>(this.employeeID);
        if (employee == null)
        {
            Debug.LogWarning("Dropped change employee task command. Employee with objectID " + this.employeeID + " not found");
            return;
        }

        employee.setRepairVandalism(this.repairVandalism);
    }
}
