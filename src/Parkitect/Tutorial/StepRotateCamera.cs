/*
 * Tutorial step that accumulates camera yaw rotation across isFinished calls. It turns off
 * automatic continuation and finishes after more than 90 degrees of total turning.
 */
using UnityEngine;

namespace Parkitect.Tutorial;

public class StepRotateCamera : TutorialStep
{
	private float cameraRotateDistance;

	private float cameraRotation;

	public override void onStart()
	{
		base.onStart();
		setContinueAutomatically(continueAutomatically: false);
		cameraRotation = Camera.main.transform.eulerAngles.y;
	}

	public override bool isFinished()
	{
		// DeltaAngle takes the short way around. Going from 350 to 10 degrees adds 20, not 340,
		// and both turning directions add up.
		cameraRotateDistance += Mathf.Abs(Mathf.DeltaAngle(Camera.main.transform.eulerAngles.y, cameraRotation));
		cameraRotation = Camera.main.transform.eulerAngles.y;
		return base.isFinished() && cameraRotateDistance > 90f;
	}
}
