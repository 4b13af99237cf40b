/*
 * Tutorial precondition that highlights UI elements carrying the given tag on setup, and clears
 * that highlight on remove.
 */
using Parkitect.UI;

namespace Parkitect.Tutorial
{
	public class PreconditionHighlightUI : TutorialPrecondition
	{
		private string tagString;

		public PreconditionHighlightUI(string tagString)
		{
			this.tagString = tagString;
		}
		
		public void setup()
		{
			UITagSystem.Instance.highlight(tagString, true);
		}

		public void remove()
		{
			UITagSystem.Instance.highlight(tagString, false);
		}
	}
}
