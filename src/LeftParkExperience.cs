/*
 * Records a guest leaving the park, with only a fixed description.
 */
using UnityEngine;

public class LeftParkExperience : Experience
{
    public LeftParkExperience()
    {
    }

    public LeftParkExperience(Vector3 position) : base(position)
    {
    }

    public override string getDescription()
    {
        return I18N.GetString("Left the park");
    }
}
