using System;
using Parkitect.Mods.AssetPacks;

/// <summary>
/// One object of an asset pack, as the pack's description file lists it: its prefab in the bundle
/// (by Guid), what kind of object it becomes (Type) and the settings that kind reads.
/// </summary>
[Serializable]
public class Asset
{
	public string Guid;
	public string Name;
	public AssetType Type;
	public SpawnSound SpawnSound;

	/// <summary>
	/// Walls: the blocked sides as Wall.BlockedSide flags, and the wall height.
	/// </summary>
	public int WallSettings;
	public float Height;

	/// <summary>
	/// Trains: the tracked ride (by unlocalized name) they run on and their cars.
	/// </summary>
	public string TrackedRideName;
	public float RainProtection;
	public int DefaultTrainLength = 1;
	public int MinTrainLength = 1;
	public int MaxTrainLength = 1;
	public Seat.SittingType SittingType = Seat.SittingType.NORMAL_RIDE;
	public CoasterCar LeadCar;
	public CoasterCar Car;
	public CoasterCar RearCar;
}
