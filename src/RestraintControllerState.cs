/// <summary>
/// Saved restraint state: open or closed, plus seconds left in the transition.
/// </summary>
public class RestraintControllerState : SerializedRawObject {
    [Serialized]
    public State currentState;
    [Serialized]
    public float remainingTransitionTime = -1;

    public enum State {
        OPEN, CLOSED
    }
}
