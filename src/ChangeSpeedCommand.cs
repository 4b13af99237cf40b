/*
 * Forwards a game-speed change, together with the player who sent it, to the multiplayer
 * controller as an ordered, online-only command.
 */
using UnityEngine;

[System.Serializable]
public class ChangeSpeedCommand : OrderedCommand
{
	[SerializeField]
	private float speed;

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public ChangeSpeedCommand()
	{
	}

	public ChangeSpeedCommand(float speed)
	{
		this.speed = speed;
	}

	public override void run()
	{
		CommandController.Instance.multiplayerController.onChangeGameSpeed(sender, speed);
	}
}
