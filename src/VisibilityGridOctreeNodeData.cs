/// <summary>
/// Pairs a ulong objectIdAndCellIndex key with an IVisibilityGridEntry.
/// </summary>
public struct VisibilityGridOctreeNodeData
{
  public ulong objectIdAndCellIndex;
  public IVisibilityGridEntry visibilityGridEntry;
}
