/*
 * Four recording duration modes, numbered 0 to 3; Manual is zero, so it is the default.
 */
namespace UnityEngine.Recorder;

public enum DurationMode
{
  Manual,
  SingleFrame,
  FrameInterval,
  TimeInterval,
}
