/*
 * Picks up a person by object ID. The instance run looks the person up and passes it, with its
 * own-command and replay flags and sender, to a static run; a missing person does nothing.
 */
using Parkitect.UI;
using UnityEngine;

public class PickUpPersonCommand : OrderedCommand
{
	[SerializeField]
	private uint personID;

	public PickUpPersonCommand()
	{
	}

	public PickUpPersonCommand(Person person)
	{
		personID = person.objectID;
	}

	public override void run()
	{
		Person serializedObject = GameController.Instance.getSerializedObject<Person>(personID);
		if (!(serializedObject == null))
		{
			run(serializedObject, isOwnCommand, isReplayCommand, sender);
		}
	}

	public static void run(Person person, bool isOwnCommand, bool isReplay, AbstractNetworkClient.INetworkPlayer sender)
	{
		// The local player's live pickup goes through PersonPickUpTool. Every other case stops the
		// person's transform writes and switches it straight to PickedUpBehaviour.
		if (isOwnCommand && !isReplay)
		{
			PersonPickUpTool.Instance.pickUpPerson(person);
			return;
		}
		person.writeTransform = false;
		person.instantlyChangeBehaviour<PickedUpBehaviour>();
		// Outside replays, the sender's cursor gets a MultiplayerCursorAttachmentPerson, which
		// moves the person along with the cursor on each update.
		if (!isReplay && CommandController.Instance.isInMultiplayerMode() && CommandController.Instance.multiplayerController.tryGetStateForNetworkID(sender.getID(), out NetworkState state))
		{
			state.cursorData.cursor.attachObject(new MultiplayerCursorAttachmentPerson(person));
			state.cursorData.cursor.setCursor(CursorType.PICKUP);
			state.cursorData.show();
		}
	}
}
