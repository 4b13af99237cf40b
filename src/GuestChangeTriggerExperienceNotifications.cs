/*
 * Turns experience notifications for a guest on or off, with the guest found by object ID. If the
 * guest is not found, the command is dropped with a warning.
 */
using UnityEngine;


public class GuestChangeTriggerExperienceNotifications : OrderedCommand
{
	[SerializeField]
    private uint guestID;

    [SerializeField]
    private bool trigger;

    public GuestChangeTriggerExperienceNotifications()
    {
    }

    public GuestChangeTriggerExperienceNotifications(Guest guest, bool trigger)
    {
        this.guestID = guest.objectID;
        this.trigger = trigger;
    }

    public override void run()
    {
        Guest guest = GameController.Instance.getSerializedObject<Guest>(this.guestID);
        if (guest == null)
        {
            Debug.LogWarning("Dropped change guest trigger experience notifications command. Could not find guest by id: " + this.guestID);
            return;
        }
        
        guest.setTriggerExperienceNotifications(this.trigger);
    }
}
