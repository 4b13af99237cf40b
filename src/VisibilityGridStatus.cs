/// <summary>
/// Four visibility grid statuses numbered 0 to 3; NONE is zero, so it is the default.
/// </summary>
public enum VisibilityGridStatus
{
  NONE,
  UPDATING,
  UP_TO_DATE,
  REMOVING,
}
