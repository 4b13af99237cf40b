using UnityEngine;

namespace Parkitect.Tutorial;

/// <summary>
/// Tutorial step that accumulates changes in the camera's zoom percentage across isFinished calls.
/// It turns off automatic continuation and finishes once the total exceeds 0.3.
/// </summary>
public class StepZoom : TutorialStep
{
	private float cameraZoomDistance;

	private float cameraZoom;

	public override void onStart()
	{
		base.onStart();
		setContinueAutomatically(continueAutomatically: false);
		cameraZoom = GameController.Instance.cameraController.getZoomPercentage();
	}

	public override bool isFinished()
	{
		// Changes add up in either direction. Reads of 0.2, 0.4 and 0.6 give 0.2 + 0.2 = 0.4,
		// which finishes the step.
		cameraZoomDistance += Mathf.Abs(Mathf.DeltaAngle(GameController.Instance.cameraController.getZoomPercentage(), cameraZoom));
		cameraZoom = GameController.Instance.cameraController.getZoomPercentage();
		return base.isFinished() && cameraZoomDistance > 0.3f;
	}
}
