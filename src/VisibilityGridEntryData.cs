/// <summary>
/// Bundles a uint handle, a VisibilityGridCell array and the object type flags.
/// </summary>
public struct VisibilityGridEntryData
{
  public uint handle;
  public VisibilityGridCell[] cells;
  public VisibilityGridObjectTypeFlag flags;
}
