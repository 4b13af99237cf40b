/*
 * Renames the park to the stored name when run, as an ordered, buffered command that also triggers
 * on send.
 */
using UnityEngine;

public class ParkChangeNameCommand : OrderedBufferedCommand
{
	[SerializeField]
	private string name;

	public override bool triggerOnSend()
	{
		return true;
	}

	public ParkChangeNameCommand()
	{
	}

	public ParkChangeNameCommand(string name)
	{
		this.name = name;
	}

	public override void run()
	{
		GameController.Instance.park.setParkName(name);
	}
}
