/*
 * Class attribute naming the serialized position key, "pos" by default.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class SerializedPosition : Serialized
{
	public SerializedPosition()
		: base("pos")
	{
	}

	public SerializedPosition(string name)
		: base(name)
	{
	}
}
