/*
 * Declares a window type that adds nothing to UIWindow.
 */
namespace Parkitect.UI
{
  public class ResearchWindow : UIWindow
  {
  }
}
