/*
 * Saves a customization as one object and restores it with a serialization context.
 */
using UnityEngine;

public interface IObjectCustomization
{
	object serialize();

	void deserialize(SerializationContext context, object data);
}
