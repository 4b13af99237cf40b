/*
 * Turns one asset-pack asset into a sequence of Unity objects during mod loading.
 */
using System;
using System.Collections.Generic;
using Parkitect.Mods.AssetPacks;
using UnityEngine;

public interface ICustomAssetLoader
{
	IEnumerable<UnityEngine.Object> loadCustomAsset(Asset asset, ModLoadingContext context);
}
