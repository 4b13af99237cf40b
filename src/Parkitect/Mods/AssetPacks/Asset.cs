using System;
using System.Collections.Generic;
using Parkitect.Mods.AssetPacks;
using UnityEngine;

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
	public float Price;
	public Color[] CustomColors = new Color[0];

	/// <summary>
	/// Scenery: the build menu category and the grid the object snaps to.
	/// </summary>
	public string Category;
	public bool BuildOnGrid;
	public bool SnapCenter = true;
	public float GridSubdivision = 1f;

	/// <summary>
	/// Benches: whether guests can lean back.
	/// </summary>
	public bool HasBackRest = true;

	/// <summary>
	/// Fences: the prefabs (by Guid) of the flat piece and of the post.
	/// </summary>
	public string FenceFlat;
	public string FencePost;

	/// <summary>
	/// Flat rides: footprint in tiles, ratings and the waypoints guests walk along.
	/// </summary>
	public int XSize = 1;
	public int ZSize = 1;
	public float Excitement;
	public float Intensity;
	public float Nausea;
	public List<Parkitect.Mods.AssetPacks.Waypoint> Waypoints = new List<Parkitect.Mods.AssetPacks.Waypoint>();

	/// <summary>
	/// Light show: lights, the groups they are switched in and the loops that play the groups.
	/// </summary>
	public List<Parkitect.Mods.AssetPacks.LightSequenceLight> LightSequenceLights = new List<Parkitect.Mods.AssetPacks.LightSequenceLight>();
	public List<Parkitect.Mods.AssetPacks.LightSequenceGroup> LightSequenceGroups = new List<Parkitect.Mods.AssetPacks.LightSequenceGroup>();
	public List<Parkitect.Mods.AssetPacks.LightSequenceLoop> LightSequenceLoops = new List<Parkitect.Mods.AssetPacks.LightSequenceLoop>();

	/// <summary>
	/// Custom assets: the type a registered ICustomAssetLoader loads.
	/// </summary>
	public string CustomType;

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
