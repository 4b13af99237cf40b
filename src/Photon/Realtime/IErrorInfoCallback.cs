/*
 * Callback contract whose single method receives an ErrorInfo object.
 */
namespace Photon.Realtime;

public interface IErrorInfoCallback
{
  void OnErrorInfo(ErrorInfo errorInfo);
}
