/*
 * Spawns the performance issues window from its prefab, fills it with a message and stack trace
 * through the base initializer, titles it "Error" in the current language and returns it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
  public class PerformanceIssuesWindow : StacktraceErrorWindow
  {
    public Toggle hideErrorSessionToggle;

    public static PerformanceIssuesWindow launch(
      string text,
      string stacktraceText)
    {
      PerformanceIssuesWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<PerformanceIssuesWindow>(ScriptableSingleton<UIAssetManager>.Instance.performanceIssuesWindowGO);
      window.initialize(text, stacktraceText);
      window.windowFrame.setTitle(I18N.GetString("Error"));
      return window;
    }
  }
}
