/*
 * Gives the person a random chance to start a long-term plan, and always returns SUCCESS whether
 * or not a plan was triggered.
 */
using BehaviourTree;

public class TriggerLongTermPlanAction : Node
{
    private Person person;

    public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
    {
        base.initialize(dataContext, isDeserialized, serializationContext);
        person = dataContext.person;
    }

    protected override Result run(float deltaTime, DataContext dataContext)
    {
        // Triggers only when the roll comes out as 0.
        if (RandomGenerator.Instance().Range(0, 6) == 0)
        {
            person.triggerLongTermPlan();
        }

        return Result.SUCCESS;
    }
}
