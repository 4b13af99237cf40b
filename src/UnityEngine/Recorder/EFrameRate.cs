using System;

namespace UnityEngine.Recorder;

[Flags]
public enum EFrameRate
{
  /// <summary>
  /// Value 2 has no member: FR_CUSTOM is 1 and FR_23 is 4.
  /// </summary>
  FR_CUSTOM = 1,
  FR_23 = 4,
  FR_24 = 8,
  FR_25 = 16, // 0x00000010
  FR_29 = 32, // 0x00000020
  FR_30 = 64, // 0x00000040
  FR_50 = 128, // 0x00000080
  FR_59 = 256, // 0x00000100
  FR_60 = 512, // 0x00000200
}
