/*
 * Internal list of five ways to join or create a room, numbered 0 to 4.
 */
namespace Photon.Realtime;

internal enum JoinType
{
  CreateRoom,
  JoinRoom,
  JoinRandomRoom,
  JoinRandomOrCreateRoom,
  JoinOrCreateRoom,
}
