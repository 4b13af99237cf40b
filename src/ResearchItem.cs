/// <summary>
/// Captures a researchable's category, display name and reference name at construction, and keeps
/// the researchable itself for reference comparisons.
/// </summary>
public class ResearchItem
{
    public ResearchCategoryType category { get; private set; }
    public string name { get; private set; }
    public string referenceName { get; private set; }
    public IResearchable researchable { get; private set; }

    public ResearchItem(IResearchable researchable)
    {
        this.category = researchable.getResearchCategory();
        this.name = researchable.getResearchName();
        this.referenceName = researchable.getResearchReferenceName();
        this.researchable = researchable;
    }
}
