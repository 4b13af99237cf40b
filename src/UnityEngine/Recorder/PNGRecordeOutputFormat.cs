/*
 * Three output image formats numbered 0 to 2, with PNG at zero.
 */
namespace UnityEngine.Recorder;

public enum PNGRecordeOutputFormat
{
  PNG,
  JPEG,
  EXR,
}
