/*
 * Serializable asset kinds, numbered 0 to 10 in order, followed by the separate values 10001 and
 * 10002.
 */
using System;

namespace Parkitect.Mods.AssetPacks;

[Serializable]
public enum AssetType
{
  Deco,
  Wall,
  Trashbin,
  Bench,
  Fence,
  Lamp,
  Sign,
  Tv,
  FlatRide,
  ImageSign,
  Train = 10, // 0x0000000A
  ParticleEffect = 10001, // 0x00002711
  Custom = 10002, // 0x00002712
}
