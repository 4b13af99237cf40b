/*
 * Drops a person at a stored position. For another player's command in multiplayer, it also clears
 * that player's mirrored cursor when the cursor was carrying this person.
 */
using Parkitect.UI;
using UnityEngine;

public class PersonDropCommand : OrderedCommand
{
	[SerializeField]
	private uint personID;

	[SerializeField]
	private Vector3 position;

	public PersonDropCommand()
	{
	}

	public PersonDropCommand(Person person, Vector3 position)
	{
		personID = person.objectID;
		this.position = position;
	}

	public override void run()
	{
		Person serializedObject = GameController.Instance.getSerializedObject<Person>(personID);
		// The cursor is also cleared when the person can no longer be found, so a remote cursor
		// does not keep holding a person attachment.
		if (!isOwnCommand && CommandController.Instance.isInMultiplayerMode() && CommandController.Instance.multiplayerController.tryGetStateForNetworkID(sender.getID(), out NetworkState state) && state.cursorData.cursor.getAttachedObject() is MultiplayerCursorAttachmentPerson multiplayerCursorAttachmentPerson && (serializedObject == null || multiplayerCursorAttachmentPerson.person == serializedObject))
		{
			state.cursorData.cursor.detachObject();
			state.cursorData.cursor.hide(false);
		}
		if (!(serializedObject == null))
		{
			// The drop itself happens for every sender, including the local player, as long as the
			// person exists.
			serializedObject.dropAt(position);
		}
	}
}
