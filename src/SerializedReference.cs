/*
 * Marks a field or property that is serialized as a reference, with an optional stored name.
 */
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SerializedReference : Serialized
{
	public SerializedReference()
	{
	}

	public SerializedReference(string name) : base(name)
	{
	}
}
