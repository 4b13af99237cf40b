/*
 * Delivers a chat message. On run, the sender's network state supplies the player name and colour
 * shown with the text.
 */
using UnityEngine;

[System.Serializable]
public class ChatCommand : ImmediateCommand
{
	[SerializeField]
	private string message;

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public override bool triggerOnSend()
	{
		return true;
	}

	public override bool maySendIfDesynced()
	{
		return true;
	}

	public ChatCommand()
	{
	}

	public ChatCommand(string message)
	{
		this.message = message;
	}

	public override void run()
	{
		// Messages from a sender without a known network state are dropped silently.
		if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(sender.getID(), out NetworkState state))
		{
			CommandController.Instance.multiplayerController.addChatMessage(state.playerName, message, state.color);
		}
	}
}
