/// <summary>
/// A tracked ride type that adds nothing beyond TrackedRide.
/// </summary>
public class JeepRide : TrackedRide {

}
