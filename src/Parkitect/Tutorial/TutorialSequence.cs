/*
 * Named, ordered list of tutorial steps with a cursor over them. goToNextStep finishes the current
 * step, advances, and starts the next one, which makes it the only path through onStart and
 * onFinish here.
 */
namespace Parkitect.Tutorial;

public class TutorialSequence
{
	public string name { get; private set; }

	private TutorialStep[] tutorialSteps;

	/// <summary>
	/// The cursor starts at -1, so no step is active until the first goToNextStep call.
	/// </summary>
	private int activeStepIndex = -1;

	public TutorialSequence(string name, params TutorialStep[] tutorialSteps)
	{
		this.name = name;
		this.tutorialSteps = tutorialSteps;
	}

	public TutorialStep getActiveStep()
	{
		if (activeStepIndex < 0 || activeStepIndex >= tutorialSteps.Length)
		{
			return null;
		}
		return tutorialSteps[activeStepIndex];
	}

	public bool goToNextStep()
	{
		getActiveStep()?.onFinish();
		activeStepIndex++;
		TutorialStep activeStep = getActiveStep();
		activeStep?.onStart();
		// With three steps, the first three calls return true. The fourth finishes the last step
		// and returns false. An empty sequence returns false on the first call.
		return activeStep != null;
	}
}
