using System.Collections;

/// <summary>
/// Leaves a list, array or dictionary member out while it has no entries.
/// </summary>
public class DontSerializeEmpty : SerializationConstraintAttribute
{
    public override bool shouldSerialize(SerializationContext context, object value)
    {
        ICollection collection = value as ICollection;
        return collection == null || collection.Count > 0;
    }
}
