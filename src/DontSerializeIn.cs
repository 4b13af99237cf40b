/// <summary>
/// Leaves the member out when writing or reading any of the given contexts, for example
/// [DontSerializeIn(SerializationContext.Context.Blueprint)].
/// </summary>
public class DontSerializeIn : SerializationContextConstraintAttribute
{
    public DontSerializeIn(params SerializationContext.Context[] contexts)
        : base(contexts)
    {
    }

    public override bool isValidContext(SerializationContext context)
    {
        return !isListedContext(context);
    }
}
