using System.Linq;

/// <summary>
/// A constraint that depends only on the context being written or read; reading checks it too, so
/// a member left out of one kind of file is not read from it either.
/// </summary>
public abstract class SerializationContextConstraintAttribute : SerializationConstraintAttribute
{
    public readonly SerializationContext.Context[] contexts;

    protected SerializationContextConstraintAttribute(SerializationContext.Context[] contexts)
    {
        this.contexts = contexts;
    }

    /// <summary>
    /// Whether the context is one of the listed ones; a listed value can combine several flags,
    /// any of which counts.
    /// </summary>
    protected bool isListedContext(SerializationContext context)
    {
        return context != null && contexts.Any(listed => (context.context & listed) != 0);
    }

    public abstract bool isValidContext(SerializationContext context);

    public override bool shouldSerialize(SerializationContext context, object value)
    {
        return isValidContext(context);
    }
}
