/// <summary>
/// Serialized unlock state for one item reference name.
/// </summary>
public class ResearchRule : SerializedRawObject
{

    [Serialized]
    public bool canUnlock;
    [Serialized]
    public bool isUnlocked;
    [Serialized]
    public string name;
}
