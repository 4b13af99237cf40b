/*
 * Unlocks once the player has manually banned a set number of vandals. The running count is kept
 * in a field and written into the save values so progress carries across loads. initialize
 * subscribes to the ban event; deInitialize unsubscribes only when the event manager still exists.
 */
using System.Collections.Generic;

internal class BanXVandalsAchievement : AbstractAchievement
{
    private readonly int unlockValue;
    private int banCount;

    public BanXVandalsAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnVandalBanned += onVandalBanned;
    }

    private void onVandalBanned(Guest vandal, bool manually)
    {
        // Short-circuit: bans with manually false never increment the count. With unlockValue 3,
        // the third manual ban completes, and each later ban calls setCompleted again.
        if (manually && ++banCount >= unlockValue) setCompleted();
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnVandalBanned -= onVandalBanned;
        }
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["banCount"] = banCount;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // The stored value is unboxed as long before narrowing, so it must come back from the
        // values dictionary as a long; a missing key leaves the count as it was.
        if (values.ContainsKey("banCount")) banCount = (int) (long)values["banCount"];
    }
}
