/*
 * Two frame rate modes: Variable is zero and is the default, and Constant is one.
 */
namespace UnityEngine.Recorder;

public enum FrameRateMode
{
  Variable,
  Constant,
}
