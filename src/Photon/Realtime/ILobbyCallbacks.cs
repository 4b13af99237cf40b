/*
 * Callbacks for joining and leaving a lobby, for room list updates and for lobby statistics lists.
 */
using System.Collections.Generic;

namespace Photon.Realtime;

public interface ILobbyCallbacks
{
  void OnJoinedLobby();

  void OnLeftLobby();

  void OnRoomListUpdate(List<RoomInfo> roomList);

  void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics);
}
