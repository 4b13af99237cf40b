/*
 * Serializable command holding a ride's object ID and a train count. When run, it looks the ride
 * up by ID and applies the count; a missing ride drops the command with a warning.
 */
using UnityEngine;

public class VehicleRideChangeTrainCountCommand : OrderedCommand
{
	[SerializeField]
	private uint vehicleRideID;

	[SerializeField]
	private int trainCount;

	public VehicleRideChangeTrainCountCommand()
	{
	}

	public VehicleRideChangeTrainCountCommand(VehicleRide vehicleRide, int trainCount)
	{
		// Only the ID is kept, so the command serializes plainly; run looks the ride up again by
		// it.
		this.vehicleRideID = vehicleRide.objectID;
		this.trainCount = trainCount;
	}

	public override void run()
	{
		VehicleRide serializedObject = GameController.Instance.getSerializedObject<VehicleRide>(this.vehicleRideID);
		if (serializedObject == null)
		{
			Debug.LogWarning("Dropped command. Could not find object by id: " + this.vehicleRideID);
		}
		else
		{
			serializedObject.setTrainCount(this.trainCount);
		}
	}
}
