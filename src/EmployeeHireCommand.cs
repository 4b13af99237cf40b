/*
 * Hires an employee of a given prefab type in a chosen costume. It spawns the person
 * uninitialized, applies the costume, initializes it and raises the hired event. Then it passes
 * the employee to PickUpPersonCommand.run with this command's ownership, replay flag and sender.
 */
using System.Linq;
using UnityEngine;

public class EmployeeHireCommand : OrderedCommand
    {
        [SerializeField]
        private Prefabs employeePrefab;

        [SerializeField]
        private int costumeIndex;

        public EmployeeHireCommand()
        {
        }
	
        public EmployeeHireCommand(Prefabs employeePrefab, int costumeIndex)
        {
	        this.employeePrefab = employeePrefab;
	        this.costumeIndex = costumeIndex;
        }

        public override void run()
        {
	        Employee prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<Employee>(this.employeePrefab);
	        // The index is checked against the prefab's costumes; e.g. index 2 is rejected when
	        // there are 2 costumes.
	        if (prefab == null || prefab.costumes == null || this.costumeIndex < 0 || this.costumeIndex >= prefab.costumes.Count())
	        {
		        Debug.LogWarning("Dropped hire employee command. Costume index " + this.costumeIndex + " not found");
		        return;
	        }

	        Employee employee = (Employee) GameController.Instance.park.spawnUnInitializedPerson(this.employeePrefab, null);
	        // The costume is applied before Initialize, which runs only after the costume is set.
	        employee.applyCostume( employee.costumes[this.costumeIndex]);
	        employee.Initialize();

	        // The event is raised only after Initialize has returned.
	        EventManager.Instance.RaiseOnEmployeeHired(employee);
	        
	        PickUpPersonCommand.run(employee, this.isOwnCommand, this.isReplayCommand, this.sender);
        }
    }
