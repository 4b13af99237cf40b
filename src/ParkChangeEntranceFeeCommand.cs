/*
 * Sets the park's entrance fee to the stored value when run, as an ordered, buffered command.
 */
using UnityEngine;

public class ParkChangeEntranceFeeCommand : OrderedBufferedCommand
{
	[SerializeField]
	private float fee;

	public ParkChangeEntranceFeeCommand()
	{
	}

	public ParkChangeEntranceFeeCommand(float fee)
	{
		this.fee = fee;
	}

	public override void run()
	{
		GameController.Instance.park.parkInfo.setParkEntranceFee(fee);
	}
}
