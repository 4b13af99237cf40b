/// <summary>
/// A seat tied to its flat ride, moving while the cycle runs unbroken.
/// </summary>
public class FlatRideSeat : AttractionSeat
{
	public FlatRide flatRide;

	public override Attraction getAttraction()
	{
		return flatRide;
	}

	public override bool isMoving()
	{
		return flatRide.rideCycleIsRunning && !flatRide.isBroken();
	}
}
