/// <summary>
/// Go-kart light counters, serialized: seconds spent counting up before the start, and seconds
/// since the ride went active.
/// </summary>
public class StationStateDisplayStateGoKarts : StationStateDisplayState
{
	[Serialized]
	public float countdown;

	[Serialized]
	public float runningSince;
}
