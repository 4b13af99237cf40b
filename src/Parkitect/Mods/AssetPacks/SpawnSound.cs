namespace Parkitect.Mods.AssetPacks;

public enum SpawnSound
{
  /// <summary>
  /// Listed alphabetically, not by value: GenericMetal 16 precedes Lamp 7. Check numbers before
  /// adding members.
  /// </summary>
  None = 0,
  Bench = 1,
  Door = 2,
  Fence = 3,
  GenericSmall = 4,
  GenericMedium = 5,
  GenericLarge = 6,
  GenericMetal = 16, // 0x00000010
  GenericWood = 17, // 0x00000011
  Lamp = 7,
  PlantSmall = 18, // 0x00000012
  PlantMedium = 19, // 0x00000013
  PlantLarge = 20, // 0x00000014
  RockSmall = 8,
  RockLarge = 9,
  Shape = 10, // 0x0000000A
  TrashBin = 11, // 0x0000000B
  TreeSmall = 12, // 0x0000000C
  TreeLarge = 13, // 0x0000000D
  Wall = 14, // 0x0000000E
  Window = 15, // 0x0000000F
}
