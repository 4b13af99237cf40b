using UnityEngine;

public interface IVisibilityGridEntry
{
	/// <summary>
	/// Function must be called so we can "see" this object.
	/// 
	/// Will return null if VisualScore (and highres version) is not accurate!
	/// </summary>
	/// <returns></returns>
	VoxelizeInstruction getVoxelizeInstruction();

	/// <summary>
	/// The grid keeps its per-entry bookkeeping on the entry itself, through this property.
	/// </summary>
	VisibilityGridEntryData visibilityGridData { get; set; }

	/// <summary>
	/// Returns the visual score of this object at the current time.
	/// This might be called very frequently and must not allocate memory.
	/// </summary>
	/// <returns></returns>
	VisualScoreInfo getVisualScore();

	uint getVisibilityGridOctreeID();

	BuildableObject getBuildableObject();
}
/// <summary>
/// This is kept apart from IVisibilityGridEntry, so entries can opt in to the preparation call
/// without it.
/// </summary>
public interface IVisibilityGridEntryPrepareUse
{
	void onBeforeUseInVisibilityGrid();
}
/// <summary>
/// This is optional in the same way, and lets an entry hand over a different GameObject for
/// voxelization.
/// </summary>
public interface ICustomizedVisibilityGridEntry
{
	GameObject getGameObjectForVoxelization();
}
