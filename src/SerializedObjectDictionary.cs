/*
 * Marks a field or property as a serialized object dictionary, with an optional stored name.
 */
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SerializedObjectDictionary : Serialized
{
	public SerializedObjectDictionary()
	{
	}

	public SerializedObjectDictionary(string name) : base(name)
	{
	}
}
