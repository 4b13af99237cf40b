using System;

/// <summary>
/// Marks a field or property that Serializer writes and SavegameDeserializer reads back. The key is
/// name, or the member's own name when name is empty.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
public class Serialized : Attribute
{
    public readonly string name;

    public Serialized()
        : this(string.Empty)
    {
    }

    public Serialized(string name)
    {
        this.name = name;
    }
}
