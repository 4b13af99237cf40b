/// <summary>
/// Three temperature preferences; NONE is zero, so a default value reads as NONE.
/// </summary>
public enum TemperaturePreference
{
  NONE,
  COLD,
  HOT,
}
