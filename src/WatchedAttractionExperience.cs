/*
 * Records a guest watching an attraction without riding it. Two entries match only when they refer
 * to the same attraction, and a missing attraction shows as "?".
 */
using UnityEngine;

public class WatchedAttractionExperience : Experience
{
    public WatchedAttractionExperience()
    {
    }

    public WatchedAttractionExperience(Vector3 position, Attraction attraction) : base(position)
    {
        this.attraction = attraction;
    }

    public override bool isEqualTo(Experience other)
    {
        // The base type check runs first, so the cast always succeeds here.
        return base.isEqualTo(other) && attraction == (other as WatchedAttractionExperience).attraction;
    }

    public override string getDescription()
    {
        string text = "?";
        if (attraction != null)
        {
            text = attraction.getCustomizedColorizedName();
        }
        return I18N.GetString("Watched {0}", new object[]
        {
            text
        });
    }

    [SerializedReference]
    public Attraction attraction
    {
        get;
        private set;
    }
}
