/*
 * Class attribute naming the serialized rotation key, "rot" by default.
 */
using System;
[AttributeUsage(AttributeTargets.Class)]
public class SerializedRotation : Serialized
{
	public SerializedRotation()
		: base("rot")
	{
	}

	public SerializedRotation(string name)
		: base(name)
	{
	}
}
