/*
 * Records a guest entering an attraction through a given station controller.
 */
using UnityEngine;

public class EnteredAttractionExperience : Experience
{
    public EnteredAttractionExperience()
    {
    }

    public EnteredAttractionExperience(Vector3 position, StationController stationController) : base(position)
    {
        this.stationController = stationController;
    }

    public override bool isEqualTo(Experience other)
    {
        // Both entries have the same runtime type once base.isEqualTo passes, so the cast cannot
        // give null. Two entries match only when their station controllers are the same.
        return base.isEqualTo(other) && stationController == (other as EnteredAttractionExperience).stationController;
    }

    public Attraction getAttraction()
    {
        // Returns null when no station controller is stored.
        return stationController?.getAttraction();
    }

    public override string getDescription()
    {
        string attractionName = "?";
        // The attraction name falls back to "?" when either the controller or its attraction is
        // missing.
        if (stationController != null && stationController.getAttraction() != null)
        {
            attractionName = stationController.getAttraction().getCustomizedColorizedName();
        }
        return I18N.GetString("Entered {0}", new object[]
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
