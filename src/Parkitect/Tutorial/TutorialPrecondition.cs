/*
 * Contract that pairs a setup step with a matching remove step.
 */
namespace Parkitect.Tutorial;

public interface TutorialPrecondition
{
  void setup();

  void remove();
}
