/*
 * Three server kinds, numbered 0 to 2: master, game and name server.
 */
namespace Photon.Realtime;

public enum ServerConnection
{
  MasterServer,
  GameServer,
  NameServer,
}
