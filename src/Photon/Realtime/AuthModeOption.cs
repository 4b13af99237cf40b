/*
 * Three authentication mode options with the explicit values 0, 1 and 2.
 */
namespace Photon.Realtime;

public enum AuthModeOption
{
  Auth = 0,
  AuthOnce = 1,
  AuthOnceWss = 2,
}
