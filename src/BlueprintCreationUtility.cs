using System.Collections.Generic;

/// <summary>
/// Picks the objects that go into a blueprint: player-built objects and everything belonging to
/// them (a ride's stations, supports...), each once.
/// </summary>
public static class BlueprintCreationUtility
{
	public static bool isValidBlueprintObject(SerializedMonoBehaviour serializedObject)
	{
		BuildableObject buildableObject = serializedObject as BuildableObject;
		return buildableObject != null && buildableObject.canBeBlueprinted && !buildableObject.isPreview && buildableObject.canBeSerialized();
	}

	/// <summary>
	/// With sortByBuildOrder the objects come in the order they were built (by object ID), so on
	/// loading an object is placed before the ones attached to it later; the count alone (for a
	/// size estimate) does not need it.
	/// </summary>
	public static List<SerializedMonoBehaviour> collectBlueprintedObjects(IList<SerializedMonoBehaviour> serializedObjects, bool sortByBuildOrder)
	{
		List<SerializedMonoBehaviour> result = new List<SerializedMonoBehaviour>();
		HashSet<SerializedMonoBehaviour> added = new HashSet<SerializedMonoBehaviour>();
		List<SerializedMonoBehaviour> belongingObjects = new List<SerializedMonoBehaviour>();
		foreach (SerializedMonoBehaviour serializedObject in serializedObjects)
		{
			if (!isValidBlueprintObject(serializedObject))
			{
				continue;
			}
			belongingObjects.Clear();
			serializedObject.retrieveObjectsBelongingToThis(belongingObjects);
			foreach (SerializedMonoBehaviour belongingObject in belongingObjects)
			{
				if (belongingObject != null && belongingObject.canBeSerialized() && added.Add(belongingObject))
				{
					result.Add(belongingObject);
				}
			}
		}
		if (sortByBuildOrder)
		{
			result.Sort((a, b) => a.objectID.CompareTo(b.objectID));
		}
		return result;
	}
}
