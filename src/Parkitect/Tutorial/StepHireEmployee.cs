/*
 * Tutorial step that finishes once an employee of type T is added to the park. It unsubscribes
 * from the add event after the first match.
 */
namespace Parkitect.Tutorial;

public class StepHireEmployee<T> : TutorialStep where T : Employee
{
	private bool hasHiredEmployee;

	public override void onStart()
	{
		base.onStart();
		EventManager.Instance.OnEmployeeAdded += onEmployeeAdded;
	}

	private void onEmployeeAdded(Employee employee)
	{
		if (employee is T)
		{
			hasHiredEmployee = true;
			EventManager.Instance.OnEmployeeAdded -= onEmployeeAdded;
		}
	}

	public override bool isFinished()
	{
		return base.isFinished() && hasHiredEmployee;
	}
}
