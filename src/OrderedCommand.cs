using System;

/// <summary>
/// A command that changes the park: online it goes through the master player and runs on every
/// machine in the same order, at the same network tick.
/// </summary>
[Serializable]
public abstract class OrderedCommand : AbstractCommand
{
    /// <summary>
    /// The player ID of whoever issued the command; sent with it, since the master passes it on.
    /// </summary>
    public byte senderPlayerID;

    /// <summary>
    /// Whether the command also runs at once when the master receives it, before its turn in the
    /// order.
    /// </summary>
    public virtual bool triggerOnReceive()
    {
        return false;
    }

    public virtual bool canSendBeforeStartedAndJoined()
    {
        return false;
    }

    /// <summary>
    /// Whether the command counts as player activity when the network tick length adapts.
    /// </summary>
    public virtual bool isAdaptiveTickLengthRelevant()
    {
        return true;
    }
}
