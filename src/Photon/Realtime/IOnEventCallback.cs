/*
 * Callback contract that receives an ExitGames Photon EventData through OnEvent.
 */
namespace Photon.Realtime;

public interface IOnEventCallback
{
  void OnEvent(ExitGames.Client.Photon.EventData photonEvent);
}
