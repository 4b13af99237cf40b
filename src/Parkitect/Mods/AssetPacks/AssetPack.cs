/*
 * Serializable record of one asset pack: name, description, ordering priority, assets, assembly
 * names, build identifier and version string.
 */
using System;
using System.Collections.Generic;

namespace Parkitect.Mods.AssetPacks;

[Serializable]
public class AssetPack
{
	public string Name;

	public string Description;

	public int OrderPriority;

	public List<Asset> Assets = new List<Asset>();

	public List<string> Assemblies = new List<string>();

	public string BuildGuid;

	public string VersionNumber;
}
