/// <summary>
/// Holds a research category's type, name, duration and stage names, fixed by the constructor and
/// exposed through properties with private setters.
/// </summary>
public class ResearchCategory
{
    public ResearchCategory(ResearchCategoryType categoryType, string name, float duration, string[] stages)
    {
        this.categoryType = categoryType;
        this.name = name;
        this.duration = duration;
        this.stages = stages;
    }

    public ResearchCategoryType categoryType { get; private set; }

    public float duration { get; private set; }

    public string[] stages { get; private set; }

    public string unlockMessage { get; private set; }

    public string name { get; private set; }
}
