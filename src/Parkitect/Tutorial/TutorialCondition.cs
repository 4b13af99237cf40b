/*
 * Contract whose isFinished call reports whether a tutorial condition is complete.
 */
namespace Parkitect.Tutorial;

public interface TutorialCondition
{
  bool isFinished();
}
