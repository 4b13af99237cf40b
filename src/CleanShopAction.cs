/*
 * A behaviour-tree step that makes a person clean a shop from the data context a little on every
 * tick. It reports RUNNING until the shop reports itself clean.
 */
using static SerializedMonoBehaviour;

class CleanShopAction : BehaviourTree.Node
{
    const float fullCleanDuration = 60.0f;

    private string inShop;
    private Person person;
    private Shop shop;

    public CleanShopAction(string inShop)
    {
        this.inShop = inShop;
    }

    override public void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized,
        SerializationContext serializationContext)
    {
        base.initialize(dataContext, isDeserialized, serializationContext);
        shop = dataContext.get<Shop>(inShop);
        person = dataContext.person;

        person.setAnimationSpeedFromWalkingSpeed(0);
    }

    override protected Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        if (!exists(shop)) return Result.FAILED;

        // With a multiplier of 1, the per-tick amounts add up to 1.0 after 60 seconds. A
        // multiplier of 2 halves each tick's amount.
        shop.clean(deltaTime * (1 / (fullCleanDuration * (person as Janitor).getCleaningSpeedMultiplier())));

        if (!shop.isClean()) return Result.RUNNING;
        var janitor = person as Janitor;
        // Only cleaning a Toilet counts toward the janitor's toilets-scrubbed statistic.
        if (exists(janitor) && shop is Toilet)
        {
            janitor.raiseToiletsScrubbed();
        }

        return Result.SUCCESS;
    }
}
