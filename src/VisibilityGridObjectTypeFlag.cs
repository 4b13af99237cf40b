/// <summary>
/// Byte flags: SOLID_OPAQUE (3) is OPAQUE and SOLID together, and TRANSPARENT means no bits are
/// set.
/// </summary>
[System.Flags]
public enum VisibilityGridObjectTypeFlag : byte
{
  TRANSPARENT = 0,
  OPAQUE = 1,
  SOLID = 2,
  SOLID_OPAQUE = 3,
}
