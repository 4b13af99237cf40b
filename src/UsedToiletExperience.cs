/*
 * Records a guest using a toilet. The description shows the toilet's customised name, or "?" when
 * none is stored; entries compare by type only.
 */
using UnityEngine;

public class UsedToiletExperience : Experience
{
    public UsedToiletExperience()
    {
    }

    public UsedToiletExperience(Vector3 position, Toilet toilet) : base(position)
    {
        this.toilet = toilet;
    }

    public override string getDescription()
    {
        string text = "?";
        if (toilet != null)
        {
            text = toilet.getCustomizedColorizedName();
        }
        return I18N.GetString("Used {0}", new object[]
        {
            text
        });
    }

    [SerializedReference]
    public Toilet toilet
    {
        get;
        private set;
    }
}
