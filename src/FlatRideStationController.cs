/*
 * Connects StationController's guest-loading hooks to a FlatRide, forwarding each decision and
 * action to it. Seat and guest positions are refreshed on initialize, before guests enter and
 * before they leave. tick skips the ride while it is closed and waiting for guests.
 */
using UnityEngine;

public class FlatRideStationController : StationController
{
    [System.NonSerialized]
    public Waypoint entranceWaypoint;

    [System.NonSerialized]
    public Waypoint exitWaypoint;

    [System.NonSerialized]
    public Waypoints waypoints;

    private FlatRide flatRide;

    /// <summary>
    /// The cast throws if the attraction is not a FlatRide. flatRide is set before base.initialize
    /// runs.
    /// </summary>
    public override void initialize(Attraction attraction, bool isDeserialized = false, SerializationContext serializationContext = null)
    {
        flatRide = (FlatRide)attraction;
        base.initialize(attraction, isDeserialized, serializationContext);
        flatRide.setPositionsOnLetGuestsInOrOut();
        flatRide.readSeatPositions();
    }

    public override void tick()
    {
        base.tick();

        // The ride is not ticked once destroyed, or while closed and waiting for guests.
        if (!SerializedMonoBehaviour.exists(flatRide) || (state == State.WAITING_FOR_ENTERING_GUESTS && flatRide.state == Attraction.State.CLOSED))
        {
            return;
        }

        flatRide.tick(this);
    }

    protected override bool canLetMoreGuestsIn()
    {
        return flatRide.canLetMoreGuestsIn();
    }

    protected override bool shouldLetGuestsOut()
    {
        return flatRide.shouldLetGuestsOut(this);
    }

    protected override void onStartRide()
    {
        flatRide.onStartRide();
    }

    protected override void onStopRide()
    {
        flatRide.onStopRide();
    }

    protected override void onBeforeLetGuestsIn()
    {
        base.onBeforeLetGuestsIn();
        flatRide.setPositionsOnLetGuestsInOrOut();
        flatRide.readSeatPositions();
    }

    protected override void letGuestIn(Guest guest)
    {
        flatRide.letGuestIn(this, guest);
    }

    /// <summary>
    /// Positions are refreshed before the ride decides whether everyone has left.
    /// </summary>
    protected override bool letGuestsOut()
    {
        flatRide.setPositionsOnLetGuestsInOrOut();
        flatRide.readSeatPositions();
        return flatRide.letGuestsOut(this);
    }

    protected override bool rideIsReadyForNewGuests()
    {
        return flatRide.rideIsReadyForNewGuests();
    }

    protected override bool isReadyToStart()
    {
        return flatRide.isReadyToStart();
    }

    protected override bool restraintsOpened()
    {
        return flatRide.restraintsOpened();
    }

    protected override bool restraintsClosed()
    {
        return flatRide.restraintsClosed();
    }

    /// <summary>
    /// Keeps waiting while the ride is filled below its configured wait percentage.
    /// </summary>
    protected override bool needsToWaitForMoreGuests()
    {
        return (flatRide.getFillAmountPercentage() < flatRide.getFillAmountWaitPercentage());
    }

    public override bool guestsAreOut()
    {
        return flatRide.guestsAreOut(this);
    }

    protected override bool shouldLetGuestsIn()
    {
        return flatRide.shouldLetGuestsIn(this);
    }

    /// <summary>
    /// waypoints must be assigned before this is called.
    /// </summary>
    public override Vector3 getPosition()
    {
        return waypoints.transform.position;
    }
}
