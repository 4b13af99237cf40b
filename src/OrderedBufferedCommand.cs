using System;

/// <summary>
/// An ordered command that is held back while it keeps being replaced, so a burst of changes to
/// one thing (a slider being dragged) is sent once, after getTimeout seconds without change.
/// Commands of one type with the same getContextId replace each other.
/// </summary>
[Serializable]
public abstract class OrderedBufferedCommand : OrderedCommand, IBufferedCommand
{
    public bool hasTimedOut { get; private set; }

    public virtual uint getContextId()
    {
        return 0;
    }

    public virtual float getTimeout()
    {
        return 0.25f;
    }

    public virtual bool requiresForceFlush()
    {
        return false;
    }

    public void setTimedOut()
    {
        hasTimedOut = true;
    }

    public AbstractCommand getCommand()
    {
        return this;
    }
}
