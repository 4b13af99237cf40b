/// <summary>
/// Prefab identifiers numbered 0 to 13. None is 6, not zero, so a default value is
/// BrocadeFireworks.
/// </summary>
public enum ReferenceablePrefab
{
  BrocadeFireworks,
  CometFireworks,
  CrossetteFireworks,
  DragonEggsFireworks,
  Comet,
  FireworksAerialShell,
  None,
  TrailSmoke,
  TrailSparkles,
  PeonyFireworks,
  PistilFireworks,
  RingFireworks,
  SparklerFireworks,
  StrobeFireworks,
}
