/*
 * Sets the contracts for objects that are saved into and loaded from a string-keyed value
 * dictionary under a shared SerializationContext. Optional hooks run before either direction, and
 * objects can be referred to by name or id.
 */
using System.Collections.Generic;
using UnityEngine;

public interface ISerialized
{
    void serialize(SerializationContext context, Dictionary<string, object> values);

    void deserialize(SerializationContext context, Dictionary<string, object> values);
    
    bool canBeReferenced();

    string getReferenceName();

    string getId();

    void setIsDeserialized(bool value);
}
public interface IBeforeSerialize
{
	void beforeSerialize(SerializationContext context, Dictionary<string, object> values);
}
public interface IBeforeDeserialize
{
	void beforeDeserialize(SerializationContext context, Dictionary<string, object> values);
}
public interface NameReferenceableEntity
{
	string getReferenceName();
}
