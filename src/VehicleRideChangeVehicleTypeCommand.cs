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
		VehicleRide serializedObject = GameController.Instance.getSerializedObject<VehicleRide>(this.vehicleRideID);
		if (serializedObject == null)
		{
			Debug.LogWarning("Dropped command. Could not find object by id: " + this.vehicleRideID);
			return;
		}
		List<CoasterCarInstantiator> carsPrefabsForCoaster = new List<CoasterCarInstantiator>(ScriptableSingleton<AssetManager>.Instance.getCoasterCarInstantiatorsFor(serializedObject.getReferenceName()));
		bool flag = false;
		foreach (CoasterCarInstantiator coasterCarInstantiator in carsPrefabsForCoaster)
		{
			flag |= (coasterCarInstantiator.getReferenceName() == this.vehicleTypeReferenceName);
			if (flag)
			{
				break;
			}
		}
		if (!flag)
		{
			Debug.LogWarning("Dropped command. Invalid vehicle type: " + this.vehicleTypeReferenceName);
			return;
		}
		serializedObject.setCarType(this.vehicleTypeReferenceName);
	}
}
