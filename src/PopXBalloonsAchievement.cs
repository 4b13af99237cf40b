/*
 * Unlocks after a set number of balloon pops, counted from the pop event. The count is written to
 * and read back from the achievement's saved values so it survives loading.
 */
using System.Collections.Generic;

internal class PopXBalloonsAchievement : AbstractAchievement
{
    private readonly int unlockValue;

    /// <summary>
    /// Running total of pop events; restored from the popCount key.
    /// </summary>
    private int popCount;
    public PopXBalloonsAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnBalloonPopped += check;
    }

    private void check(Balloon balloon)
    {
        // Pre-increment: the pop that brings the count to unlockValue completes it, and each later
        // pop repeats setCompleted.
        if (++popCount >= unlockValue) setCompleted();
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnBalloonPopped -= check;
        }
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["popCount"] = popCount;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // The saved count must unbox as long; a missing key leaves it unchanged.
        if (values.ContainsKey("popCount")) popCount = (int) (long)values["popCount"];
    }
}
