/*
 * Tutorial step that measures cumulative camera travel across isFinished calls. It turns off
 * automatic continuation and finishes after more than 5 units of movement.
 */
using UnityEngine;

namespace Parkitect.Tutorial;

public class StepMoveCamera : TutorialStep
{
	private float cameraMoveDistance;

	private Vector3 cameraPosition;

	public override void onStart()
	{
		base.onStart();
		setContinueAutomatically(continueAutomatically: false);
		cameraPosition = Camera.main.transform.position;
	}

	public override bool isFinished()
	{
		// Each call adds the distance since the previous call, even while the base conditions are
		// unmet. Moves of 2, 2 and 1.5 total 5.5, which finishes the step.
		cameraMoveDistance += Vector3.Distance(Camera.main.transform.position, cameraPosition);
		cameraPosition = Camera.main.transform.position;
		return base.isFinished() && cameraMoveDistance > 5f;
	}
}
