/*
 * Records a guest watching fireworks from a given effect box. Two entries match only when they
 * refer to the same box, and a missing box shows as "?".
 */
using UnityEngine;

public class WatchedFireworksExperience : Experience
{
    public WatchedFireworksExperience()
    {
    }

    public WatchedFireworksExperience(Vector3 position, EffectBox effectBox) : base(position)
    {
        this.effectBox = effectBox;
    }

    public override bool isEqualTo(Experience other)
    {
        // The cast is safe because base.isEqualTo ensures both entries have this type.
        return base.isEqualTo(other) && this.effectBox == (other as WatchedFireworksExperience).effectBox;
    }

    public override string getDescription()
    {
        string text = "?";
        if (effectBox != null)
        {
            text = effectBox.getCustomizedColorizedName();
        }
        return I18N.GetString("Watched {0}", new object[]
        {
            text
        });
    }

    [SerializedReference]
    public EffectBox effectBox
    {
        get;
        private set;
    }
}
