/// <summary>
/// Queued action that has a person buy a photo of a tracked ride only when both are non-null, then
/// clears both fields.
/// </summary>
public class ActionBuyRidePhoto : IQueuedAction
{
	public Person person;

	public TrackedRide trackedRide;

	public void trigger()
	{
		if (person != null && trackedRide != null)
		{
			person.buyRidePhoto(trackedRide);
		}
		person = null;
		trackedRide = null;
	}

	public void set(Person person, TrackedRide trackedRide)
	{
		this.person = person;
		this.trackedRide = trackedRide;
	}
}
