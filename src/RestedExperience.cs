/*
 * Records that a guest took a rest; the description text is fixed.
 */
using UnityEngine;

public class RestedExperience : Experience
{
    public RestedExperience()
    {
    }

    public RestedExperience(Vector3 position) : base(position)
    {
    }

    public override string getDescription()
    {
        return I18N.GetString("Took a rest");
    }
}
