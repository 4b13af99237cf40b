/*
 * Changes a ride's vehicle type by reference name. Before applying it, run checks that the name is
 * among the car instantiators the asset manager lists for that ride's own reference name. A
 * missing ride or an unlisted type drops the command with a warning and leaves the ride unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class VehicleRideChangeVehicleTypeCommand : OrderedCommand
{
	[SerializeField]
	private uint vehicleRideID;

	[SerializeField]
	private string vehicleTypeReferenceName;

	public VehicleRideChangeVehicleTypeCommand()
	{
	}

	public VehicleRideChangeVehicleTypeCommand(VehicleRide vehicleRide, string vehicleTypeReferenceName)
	{
		this.vehicleRideID = vehicleRide.objectID;
		this.vehicleTypeReferenceName = vehicleTypeReferenceName;
	}

	public override void run()
	{
		VehicleRide vehicleRide = GameController.Instance.getSerializedObject<VehicleRide>(this.vehicleRideID);
		if (vehicleRide == null)
		{
			Debug.LogWarning("Dropped command. Could not find object by id: " + this.vehicleRideID);
			return;
		}
		// The check happens at run time against the ride's own type, so a vehicle name belonging
		// to another ride type is refused.
		List<CoasterCarInstantiator> carsPrefabsForCoaster = new List<CoasterCarInstantiator>(ScriptableSingleton<AssetManager>.Instance.getCoasterCarInstantiatorsFor(vehicleRide.getReferenceName()));
		bool isValidType = false;
		foreach (CoasterCarInstantiator coasterCarInstantiator in carsPrefabsForCoaster)
		{
			// The loop stops at the first matching name; an empty list leaves isValidType false,
			// so the command is dropped.
			isValidType |= (coasterCarInstantiator.getReferenceName() == this.vehicleTypeReferenceName);
			if (isValidType)
			{
				break;
			}
		}
		if (!isValidType)
		{
			Debug.LogWarning("Dropped command. Invalid vehicle type: " + this.vehicleTypeReferenceName);
			return;
		}
		vehicleRide.setCarType(this.vehicleTypeReferenceName);
	}
}
