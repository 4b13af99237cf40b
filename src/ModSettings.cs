/// <summary>
/// Serialized settings object holding a single flag, active, which starts as true.
/// </summary>
public class ModSettings : SerializedRawObject
{
    [Serialized] public bool active = true;
}
