/*
 * Byte-sized join modes numbered 0 to 3, with Default at zero.
 */
namespace Photon.Realtime;

public enum JoinMode : byte
{
  Default = 0,
  CreateIfNotExists = 1,
  JoinOrRejoin = 2,
  RejoinOnly = 3,
}
