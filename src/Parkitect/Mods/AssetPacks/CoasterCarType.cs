/*
 * Three coaster car kinds, numbered 0 to 2: normal, spinning and swinging.
 */
namespace Parkitect.Mods.AssetPacks;

public enum CoasterCarType
{
  Normal,
  Spinning,
  Swinging,
}
