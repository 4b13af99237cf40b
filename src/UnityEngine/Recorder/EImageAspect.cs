/*
 * Five image aspect choices, numbered 0 to 4, with x16_9 at zero.
 */
namespace UnityEngine.Recorder;

public enum EImageAspect
{
  x16_9,
  x16_10,
  x19_10,
  x5_4,
  x4_3,
}
