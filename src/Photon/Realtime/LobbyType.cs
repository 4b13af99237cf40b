/*
 * Byte-sized lobby kinds with the values 0, 2 and 3; no member has the value 1.
 */
namespace Photon.Realtime;

public enum LobbyType : byte
{
  Default = 0,
  SqlLobby = 2,
  AsyncRandomLobby = 3,
}
