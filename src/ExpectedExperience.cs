public class ExpectedExperience : SerializedRawObject
{
    public delegate void TakeAction();

    /// <summary>
    /// Called for the current head step on every behaviour change, to catch a person leaving the
    /// plan.
    /// </summary>
    public delegate void OnBehaviourChangedHandler(PersonBehaviour oldBehaviour, PersonBehaviour newBehaviour);

    //which behaviour the person should do (e.g. go to queue->enter queue->queue_behaviour->get out of the ride....)
    [Serialized] public Experience experience;

    /// <summary>
    /// Runtime-only delegates, not marked Serialized, so postProcessExpectedExperiences rebuilds
    /// them.
    /// </summary>
    public TakeAction onStartedTakeAction;
    public TakeAction onFinishedTakeAction;

    public OnBehaviourChangedHandler OnBehaviourChanged;
}
