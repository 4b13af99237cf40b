/*
 * Fires an employee by looking it up by object ID and calling Kill on it; if the employee is not
 * found, the command is dropped with a warning.
 */
using UnityEngine;


public class EmployeeFireCommand : OrderedCommand
    {
        [SerializeField]
        private uint employeeID;

        public EmployeeFireCommand()
        {
	        
        }
	
        public EmployeeFireCommand(Employee employee)
        {
	        this.employeeID = employee.objectID;
        }

        public override void run()
        {
	        Employee employee = GameController.Instance.getSerializedObject<Employee>(this.employeeID);
	        if (employee == null)
	        {
		        Debug.LogWarning("Dropped fire employee command. Employee with objectID " + this.employeeID + " not found");
		        return;
	        }
	        
	        employee.Kill();
        }
    }
