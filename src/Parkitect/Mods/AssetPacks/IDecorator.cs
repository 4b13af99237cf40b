/*
 * Internal contract for code that changes a GameObject, given an Asset and an AssetBundle.
 */
using UnityEngine;

namespace Parkitect.Mods.AssetPacks;

internal interface IDecorator
{
  void Decorate(GameObject assetGO, global::Asset asset, AssetBundle assetBundle);
}
