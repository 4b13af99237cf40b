/*
 * Records a guest leaving an attraction. Entries match when their station controllers are the
 * same, and "?" replaces a missing attraction name.
 */
using UnityEngine;

public class LeftAttractionExperience : Experience
{
    public LeftAttractionExperience()
    {
    }

    public LeftAttractionExperience(Vector3 position, StationController stationController) : base(position)
    {
        this.stationController = stationController;
    }

    public override bool isEqualTo(Experience other)
    {
        // The cast is safe because the base type check runs first.
        return base.isEqualTo(other) && stationController == (other as LeftAttractionExperience).stationController;
    }

    public override string getDescription()
    {
        string attractionName = "?";
        if (stationController != null && stationController.getAttraction() != null)
        {
            attractionName = stationController.getAttraction().getCustomizedColorizedName();
        }
        return I18N.GetString("Left {0}", new object[]
        {
            attractionName
        });
    }

    [SerializedReference]
    public StationController stationController
    {
        get;
        private set;
    }
}
