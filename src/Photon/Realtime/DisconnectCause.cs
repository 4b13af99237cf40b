/*
 * Reasons a connection ended, numbered 0 to 13 in declaration order.
 */
namespace Photon.Realtime;

public enum DisconnectCause
{
  /// <summary>
  /// This is the zero value, so a default DisconnectCause reads as None.
  /// </summary>
  None,
  ExceptionOnConnect,
  Exception,
  ServerTimeout,
  ClientTimeout,
  DisconnectByServerLogic,
  DisconnectByServerReasonUnknown,
  InvalidAuthentication,
  CustomAuthenticationFailed,
  AuthenticationTicketExpired, // 0x00000009
  MaxCcuReached, // 0x0000000A
  InvalidRegion, // 0x0000000B
  OperationNotAllowedInCurrentState, // 0x0000000C
  DisconnectByClientLogic, // 0x0000000D
}
