/// <summary>
/// Writes and reads the member only in the given contexts, for example
/// [OnlySerializeIn(SerializationContext.Context.Multiplayer)] for state that only a joining player
/// needs.
/// </summary>
public class OnlySerializeInAttribute : SerializationContextConstraintAttribute
{
    public OnlySerializeInAttribute(params SerializationContext.Context[] contexts)
        : base(contexts)
    {
    }

    public override bool isValidContext(SerializationContext context)
    {
        return isListedContext(context);
    }
}
