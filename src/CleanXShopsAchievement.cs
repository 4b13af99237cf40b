/*
 * Unlocks after a set number of shop cleanings, counted from the shop-cleaned event and saved with
 * the achievement's values so the count survives loading. initialize subscribes; deInitialize
 * unsubscribes when the event manager exists.
 */
using System.Collections.Generic;

internal class CleanXShopsAchievement : AbstractAchievement
{
    private readonly int unlockValue;
    private int cleanCount;

    public CleanXShopsAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnShopCleaned += check;
    }

    private void check(Shop shop, bool manually)
    {
        // The manually flag is ignored, so every cleaning event counts. Once the count reaches
        // unlockValue, each further cleaning calls setCompleted again.
        if (++cleanCount >= unlockValue) setCompleted();
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnShopCleaned -= check;
        }
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["cleanCount"] = cleanCount;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // The value must unbox as long; without the key the count stays unchanged.
        if (values.ContainsKey("cleanCount")) cleanCount = (int) (long)values["cleanCount"];
    }
}
