/*
 * Serializable base for plain objects that aren't components; it cannot be referenced by default,
 * so getId returns the empty string unless a subclass overrides canBeReferenced.
 */
using System.Collections.Generic;

public abstract class SerializedRawObject : ISerialized
{
	private string id = string.Empty;

	protected bool isDeserialized;

	public virtual bool canBeReferenced()
	{
		return false;
	}

	public virtual string getReferenceName()
	{
		// Defaults to the full type name, namespace included.
		return GetType().ToString();
	}

	public virtual string getId()
	{
		if (canBeReferenced() && id == string.Empty)
		{
			id = Serializer.nextId(this);
		}
		return id;
	}

	public virtual void setId(string id)
	{
		this.id = id;
	}

	public void setIsDeserialized(bool value)
	{
		isDeserialized = value;
	}

	public virtual void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
	}

	public virtual void serialize(SerializationContext context, Dictionary<string, object> values)
	{
	}
}
