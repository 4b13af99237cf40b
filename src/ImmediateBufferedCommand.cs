using System;

/// <summary>
/// An immediate command held back while it keeps being replaced, as OrderedBufferedCommand.
/// </summary>
[Serializable]
public abstract class ImmediateBufferedCommand : ImmediateCommand, IBufferedCommand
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
