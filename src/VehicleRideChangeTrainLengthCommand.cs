/*
 * Serializable command holding a ride's object ID and a train length. When run, it looks the ride
 * up by ID and applies the length; a missing ride drops the command with a warning.
 */
using UnityEngine;

public class VehicleRideChangeTrainLengthCommand : OrderedCommand
{
	[SerializeField]
	private uint vehicleRideID;

	[SerializeField]
	private int trainLength;

	public VehicleRideChangeTrainLengthCommand()
	{
	}

	public VehicleRideChangeTrainLengthCommand(VehicleRide vehicleRide, int trainLength)
	{
		// Only the ID is kept, so the command serializes plainly; run looks the ride up again by
		// it.
		this.vehicleRideID = vehicleRide.objectID;
		this.trainLength = trainLength;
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
			serializedObject.setTrainLength(this.trainLength);
		}
	}
}
