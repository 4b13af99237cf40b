/// <summary>
/// Bundles a SerializedMonoBehaviour, a local-to-world Matrix4x4, type flags and precalculated grid
/// cells.
/// </summary>
public struct VoxelizeInstruction
{
  public SerializedMonoBehaviour obj;
  public UnityEngine.Matrix4x4 localToWorldMatrix;
  public VisibilityGridObjectTypeFlag flags;
  public VisibilityGridCell[] precalculated;
}
