/*
 * Unlocks after a set number of guest park entries in total. Each entry event adds one to a
 * counter, which is saved and restored with the achievement's values so the total survives
 * loading.
 */
using System.Collections.Generic;

internal class GetXGuestsTotalAchievement : AbstractAchievement
{
    private readonly int unlockValue;

    /// <summary>
    /// Counts entry events, so a guest entering twice is counted twice.
    /// </summary>
    private int totalGuests;
    
    public GetXGuestsTotalAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
  
    public override void initialize()
    {
        EventManager.Instance.OnGuestEnteredPark += check;
    }

    private void check(Guest guest)
    {
        // Pre-increment: with unlockValue 500, the 500th entry completes, and every later entry
        // calls setCompleted again.
        if (++totalGuests >= unlockValue) setCompleted();
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnGuestEnteredPark -= check;
        }
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["totalGuests"] = totalGuests;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // The value must unbox as long; a missing key keeps the current total.
        if (values.ContainsKey("totalGuests")) totalGuests = (int) (long)values["totalGuests"];
    }
}
