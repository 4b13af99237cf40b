/*
 * Tutorial precondition that shows the hint message with the given identifier on setup, and hides
 * that same message again on remove.
 */
using Parkitect.UI;

namespace Parkitect.Tutorial
{
	public class PreconditionControlHint : TutorialPrecondition
	{
		private string messageIdentifier;

		public PreconditionControlHint(string messageIdentifier)
		{
			this.messageIdentifier = messageIdentifier;
		}
		
		public void setup()
		{
			HintMessages.Instance.setVisible(messageIdentifier, true);
		}

		public void remove()
		{
			HintMessages.Instance.setVisible(messageIdentifier, false);
		}
	}
}
