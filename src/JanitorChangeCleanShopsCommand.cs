/*
 * Sets whether a janitor cleans shops, using the flag held in the field named sweepPaths. The
 * janitor is looked up by object ID, and if it is not found the command is dropped with a warning.
 */
using UnityEngine;

public class JanitorChangeCleanShopsCommand : OrderedCommand
{
	[SerializeField]
    private uint employeeID;

    [SerializeField]
    private bool sweepPaths;

    public JanitorChangeCleanShopsCommand()
    {
    }
       
    public JanitorChangeCleanShopsCommand(Employee employee, bool sweepPaths)
    {
        this.employeeID = employee.objectID;
        this.sweepPaths = sweepPaths;
    }
    
    public override void run()
    {
	    Janitor employee = GameController.Instance.getSerializedObject<Janitor>(this.employeeID);
        if (employee == null)
        {
            Debug.LogWarning("Dropped change employee task command. Employee with objectID " + this.employeeID + " not found");
            return;
        }
        
        employee.setCleanShops(this.sweepPaths);
    }
}
