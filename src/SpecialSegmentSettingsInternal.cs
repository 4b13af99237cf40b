/// <summary>
/// Holds a special segment's prefab together with its curve angle.
/// </summary>
public class SpecialSegmentSettingsInternal
{
    public Prefabs segmentPrefab;
    public float curveAngle;
}
