/*
 * Tutorial step with the base setup, except that automatic continuation is turned off.
 */
namespace Parkitect.Tutorial
{
	public class StepText : TutorialStep
	{
		public StepText() : base()
		{
			continueAutomatically = false;
		}
	}
}
