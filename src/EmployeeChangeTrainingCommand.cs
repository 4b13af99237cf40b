/*
 * Starts or stops training for an employee found by object ID.
 */
using UnityEngine;

public class EmployeeChangeTrainingCommand : OrderedCommand
    {
        [SerializeField]
        private uint employeeID;
        
        [SerializeField]
        private bool training;

        public EmployeeChangeTrainingCommand()
        {
	        
        }
	
        public EmployeeChangeTrainingCommand(Employee employee, bool training)
        {
	        this.employeeID = employee.objectID;
	        this.training = training;
        }

        public override void run()
        {
	        Employee employee = GameController.Instance.getSerializedObject<Employee>(this.employeeID);
	        if (employee == null)
	        {
		        Debug.LogWarning("Dropped change training employee command. Employee with objectID " + this.employeeID + " not found");
		        return;
	        }
	        
	        // Training can only be turned on while a reachable, unoccupied training room exists;
	        // otherwise the command returns without a log. Turning training off is never blocked
	        // by this check.
	        if (this.training && employee.getReachableUnoccupiedTrainingRoom() == null)
	        {
		        return;
	        }
	        
	        employee.setIsTraining(this.training);
        }
    }
