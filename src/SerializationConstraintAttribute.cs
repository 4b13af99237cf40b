using System;

/// <summary>
/// Base of the attributes that can keep a [Serialized] member out of the written data. Every
/// constraint on a member must agree before it is written.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
public abstract class SerializationConstraintAttribute : Attribute
{
    public abstract bool shouldSerialize(SerializationContext context, object value);
}
