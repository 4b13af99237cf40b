/*
 * Byte-sized matchmaking modes numbered 0 to 2; FillRoom is zero, so it is the default.
 */
namespace Photon.Realtime;

public enum MatchmakingMode : byte
{
  FillRoom = 0,
  SerialMatching = 1,
  RandomMatching = 2,
}
