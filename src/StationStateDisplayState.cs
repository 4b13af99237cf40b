/// <summary>
/// Serializable base for the display state a StationController keeps for its StationStateDisplay.
/// </summary>
public abstract class StationStateDisplayState : SerializedRawObject
{
}
