/// <summary>
/// Adds one to progress for each bought product that is a ConsumableProduct and ignores all others.
/// The food and drinks that StatTracker counts separately therefore both count here. It subscribes
/// on initialize and unsubscribes on deInitialize while EventManager exists.
/// </summary>
class SellXFoodsAchievement : AbstractIntegerProgressableAchievement
{
    public SellXFoodsAchievement(string statName, string name, uint[] progressTicks, uint unlockValue) : base(statName, name, progressTicks, unlockValue)
    {
    }

    public override void initialize()
    {
        EventManager.Instance.OnProductBought += check;
    }

    private void check(Product product)
    {
        ConsumableProduct consumableProduct = product as ConsumableProduct;
        if (consumableProduct == null)
        {
            return;
        }

        setProgress(progress + 1);
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnProductBought -= check;
        }
    }
}
