/*
 * Sets whether a janitor sweeps paths. The janitor is looked up as a Janitor by object ID, and if
 * it is not found the command is dropped with a warning.
 */
using UnityEngine;

public class JanitorChangeSweepPathsCommand : OrderedCommand
{
	[SerializeField]
    private uint employeeID;

    [SerializeField]
    private bool sweepPaths;

    public JanitorChangeSweepPathsCommand()
    {
    }
       
    public JanitorChangeSweepPathsCommand(Employee employee, bool sweepPaths)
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
        
        employee.setSweepPaths(this.sweepPaths);
    }
}
