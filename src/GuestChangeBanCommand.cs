/*
 * Bans or unbans a guest that is found by object ID. As a buffered command, its context ID is the
 * guest's object ID, so commands for one guest share an ID.
 */
using UnityEngine;

public class GuestChangeBanCommand : OrderedBufferedCommand
{
    [SerializeField]
    private uint guestID;

    [SerializeField]
    private bool banned;
    
    public override uint getContextId()
    {
        return this.guestID;
    }

    public GuestChangeBanCommand()
    {
    }

    public GuestChangeBanCommand(Guest guest, bool banned)
    {
        this.guestID = guest.objectID;
        this.banned = banned;
    }

    public override void run()
    {
        Guest guest = GameController.Instance.getSerializedObject<Guest>(this.guestID);
        if (guest == null)
        {
            Debug.LogWarning("Dropped change ban guest command. Could not find guest by id: " + this.guestID);
            return;
        }

        // The second argument is always passed as false by this command.
        guest.setIsBanned(this.banned, false);
    }
}
