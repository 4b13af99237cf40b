/*
 * Switches the park to the stored Park.State when run, as an ordered command.
 */
using UnityEngine;

public class ParkChangeStateCommand : OrderedCommand
{
	[SerializeField]
	private global::Park.State state;

	public ParkChangeStateCommand()
	{
	}

	public ParkChangeStateCommand(global::Park.State state)
	{
		this.state = state;
	}

	public override void run()
	{
		GameController.Instance.park.setState(state);
	}
}
