/// <summary>
/// Extends LockBehaviourCommand for tracked rides. After the base onSuccess handling, it casts the
/// object to TrackedRide and sets its state to CLOSED.
/// </summary>
public class TrackedRideStartEditingCommand : LockBehaviourCommand {
    
    public TrackedRideStartEditingCommand() {}

    public TrackedRideStartEditingCommand(TrackedRide trackedRide) : base(trackedRide) {}

    protected override void onSuccess(SerializedMonoBehaviour serializedMonoBehaviour,
        AbstractNetworkClient.INetworkPlayer lockedByPlayer) {
        base.onSuccess(serializedMonoBehaviour, lockedByPlayer);
        
        (serializedMonoBehaviour as TrackedRide).setState(Attraction.State.CLOSED);
    }
}
