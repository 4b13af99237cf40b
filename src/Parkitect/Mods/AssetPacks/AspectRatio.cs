/*
 * Serializable enum with three ratio choices: one-to-one, two-to-one and one-to-two.
 */
using System;

namespace Parkitect.Mods.AssetPacks;

[Serializable]
public enum AspectRatio
{
  OneOne,
  TwoOne,
  OneTwo,
}
