/*
 * Records a guest using a first aid room. The description shows the room's customised name, or "?"
 * when none is stored. No isEqualTo override, so any two entries of this type match.
 */
using UnityEngine;

public class UsedFirstAidRoomExperience : Experience
{
    public UsedFirstAidRoomExperience()
    {
    }

    public UsedFirstAidRoomExperience(Vector3 position, FirstAidRoom firstAidRoom) : base(position)
    {
        this.firstAidRoom = firstAidRoom;
    }

    public override string getDescription()
    {
        string text = "?";
        if (firstAidRoom != null)
        {
            text = firstAidRoom.getCustomizedColorizedName();
        }
        return I18N.GetString("Used {0}", new object[]
        {
            text
        });
    }

    [SerializedReference]
    public FirstAidRoom firstAidRoom
    {
        get;
        private set;
    }
}
