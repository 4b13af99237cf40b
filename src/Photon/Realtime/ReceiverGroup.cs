/*
 * Byte-sized receiver groups; Others is zero, so it is the default value.
 */
namespace Photon.Realtime;

public enum ReceiverGroup : byte
{
  Others = 0,
  All = 1,
  MasterClient = 2,
}
