/// <summary>
/// Must be implemented by every object that wants to be researchable
/// </summary>
public interface IResearchable
{
    /// <summary>
    /// This category is used to sort the objects in the research tree.
    /// </summary>
    /// /// <returns></returns>
    ResearchCategoryType getResearchCategory();

    /// <summary>
    /// This reference name should be unique per stand alone object type.
    /// </summary>
    /// <returns></returns>
    string getResearchReferenceName();

    /// <summary>
    /// This is the display name of you object.
    /// </summary>
    /// <returns></returns>
    string getResearchName();

    /// <summary>
    /// Sometimes you don't want to make your object researchable in every state of the park.
    /// You can declare here if this object should be researchable in the current park or not.
    /// </summary>
    /// <returns></returns>
    bool isResearchableInPark();
}
