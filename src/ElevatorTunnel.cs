/// <summary>
/// A track tunnel type that adds no behavior of its own.
/// </summary>
public class ElevatorTunnel : TrackTunnel {
}
