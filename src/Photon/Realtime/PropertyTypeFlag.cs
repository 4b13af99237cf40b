/*
 * Byte flags in which GameAndActor (3) is Game (1) and Actor (2) combined.
 */
using System;

namespace Photon.Realtime;

[Flags]
public enum PropertyTypeFlag : byte
{
  None = 0,
  Game = 1,
  Actor = 2,
  GameAndActor = 3,
}
