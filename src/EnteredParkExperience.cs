/*
 * Records a guest entering the park, with only a fixed description.
 */
using UnityEngine;

public class EnteredParkExperience : Experience
{
    public EnteredParkExperience()
    {
    }

    public EnteredParkExperience(Vector3 position) : base(position)
    {
    }

    public override string getDescription()
    {
        return I18N.GetString("Entered the park");
    }
}
