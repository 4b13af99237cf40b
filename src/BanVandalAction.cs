/*
 * A behaviour-tree step in which a security person tries to ban a guest read from the data
 * context. During initialize it decides once whether the ban can happen and starts the matching
 * animation. Then run waits for that animation to finish before it applies the ban or fails.
 */
using static SerializedMonoBehaviour;

public class BanVandalAction : BehaviourTree.Node
{
    private string inVandal;
    private Person person;
    private Guest vandal;
    private float goalRange;

    /// <summary>
    /// The decision is serialized so that a node restored from a multiplayer save keeps its
    /// outcome. The condition below then skips recomputing it and skips restarting the animation.
    /// </summary>
    [Serialized] private bool canBan;

    public BanVandalAction(string inVandal, float goalRange)
    {
        this.inVandal = inVandal;
        this.goalRange = goalRange;
    }

    public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized,
        SerializationContext serializationContext)
    {
        base.initialize(dataContext, isDeserialized, serializationContext);
        person = dataContext.person;
        vandal = dataContext.get<Guest>(inVandal);

        if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
        {
            // The ban is possible only when the guest still exists and is strictly closer than
            // goalRange to the person at the moment of initialization.
            canBan = exists(vandal) &&
                     UnityEngine.Vector3.Distance(vandal.currentPosition, person.currentPosition) < goalRange;
            int animation = canBan ? Security.animationBanVandal : Security.animationLookForVandal;
            ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, animation);
            person.setAnimationSpeedFromWalkingSpeed(0);
            this.waitForAnimation(animation);
        }
    }

    protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        this.tickWaitingForAnimation(deltaTime);
        if (isWaitingForAnimation()) return Result.RUNNING;
        // The guest is checked again here because it may have been removed while the animation
        // played.
        if (!canBan || !exists(vandal))
            return Result.FAILED;

        vandal.setIsBanned(true);
        // Any person can run this node, but only a Security person raises the vandals-caught
        // counter.
        var security = person as Security;
        if (exists(security))
        {
            security.raiseVandalsCaught();
        }

        return Result.SUCCESS;
    }
}
