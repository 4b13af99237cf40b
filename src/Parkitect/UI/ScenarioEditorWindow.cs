/*
 * Declares a scenario editor window that adds nothing to UIWindow.
 */
namespace Parkitect.UI
{
	public class ScenarioEditorWindow : UIWindow
	{
	}
}
