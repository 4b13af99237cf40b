/*
 * Super-sampling counts whose numeric values equal the multiplier in each name, from 1 to 16.
 */
namespace UnityEngine.Recorder.Input;

public enum ESuperSamplingCount
{
  x1 = 1,
  x2 = 2,
  x4 = 4,
  x8 = 8,
  x16 = 16, // 0x00000010
}
