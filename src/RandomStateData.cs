using System.Collections.Generic;

/// <summary>
/// Holds the raw words of the main, AI and pathfinding states, filled by RandomGenerator.getState
/// and applied by loadState.
/// </summary>
public class RandomStateData : ISerialized
{
    public void serialize(SerializationContext context, Dictionary<string, object> values)
    {
    }

    public void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
    }

    public bool canBeReferenced()
    {
        return false;
    }

    public string getReferenceName()
    {
        return "RandomStateData";
    }

    public string getId()
    {
        return string.Empty;
    }

    public void setIsDeserialized(bool value)
    {
    }

    /// <summary>
    /// These fields carry the Serialized attribute that ReflectionCache.getSerializedMembers
    /// collects.
    /// </summary>
    [Serialized]
    public RandomStateSeed mainSeed = new RandomStateSeed();

    [Serialized]
    public RandomStateSeed aiSeed = new RandomStateSeed();

    [Serialized]
    public RandomStateSeed pathfindingSeed = new RandomStateSeed();
}
