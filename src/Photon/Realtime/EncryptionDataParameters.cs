/*
 * Byte keys 0, 1 and 2, for the mode entry and two secret entries.
 */
namespace Photon.Realtime;

public static class EncryptionDataParameters
{
  public const byte Mode = 0;
  public const byte Secret1 = 1;
  public const byte Secret2 = 2;
}
