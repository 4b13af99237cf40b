/*
 * Callback contract that receives a Photon OperationResponse for a web RPC.
 */
namespace Photon.Realtime;

public interface IWebRpcCallback
{
  void OnWebRpcResponse(ExitGames.Client.Photon.OperationResponse response);
}
