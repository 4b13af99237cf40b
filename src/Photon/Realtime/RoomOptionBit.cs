/*
 * Internal room options, each a distinct bit from 1 to 32, so they can be OR-combined.
 */
namespace Photon.Realtime;

internal enum RoomOptionBit
{
  CheckUserOnJoin = 1,
  DeleteCacheOnLeave = 2,
  SuppressRoomEvents = 4,
  PublishUserId = 8,
  DeleteNullProps = 16, // 0x00000010
  BroadcastPropsChangeToAll = 32, // 0x00000020
}
