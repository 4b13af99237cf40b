using System;

/// <summary>
/// Marks a class or struct that commands carry as data, so the protobuf command serializer knows
/// its fields.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class CommandDataAttribute : Attribute
{
}
