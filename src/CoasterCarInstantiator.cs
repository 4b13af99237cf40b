/*
 * An asset that describes a ride's vehicle prefabs and its train length limits, and creates each
 * car of a train from the prefab picked for that car's index. getVehicleGO makes the choice and
 * subclasses override it to add more positions. instantiateVehicle clones the chosen prefab at the
 * origin with no rotation.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu()]
public class CoasterCarInstantiator : ReferenceableScriptableObject, IExtractString {
	public string displayName;
	public Vehicle frontVehicleGO;
	public Vehicle vehicleGO;
	public Vehicle backVehicleGO;
	[Header("Train Settings")]
	public int defaultTrainLength = 1;
	public int minTrainLength = 1;
	public int maxTrainLength = 1;
	public AttractionSeatConfiguration[] seatConfigurations =
		new AttractionSeatConfiguration[] {new AttractionSeatConfiguration()};
	[Range(0, 1)] public float rainProtection = 0;

	public Vehicle instantiateVehicle(int carIndex, int trainLength) {
		return Instantiate(getVehicleGO(carIndex, trainLength), Vector3.zero, Quaternion.identity);
	}

	/// <summary>
	/// Car 0 gets the front prefab if one is set, the last car gets the back prefab if one is set,
	/// and every other car gets vehicleGO. In a one-car train with no front prefab, the back prefab
	/// is used if it is set.
	/// </summary>
	public virtual Vehicle getVehicleGO(int carIndex, int trainLength) {
		if (carIndex == 0 && frontVehicleGO != null) {
			return frontVehicleGO;
		} else if (carIndex == trainLength - 1 && backVehicleGO) {
			return backVehicleGO;
		}

		return vehicleGO;
	}

	public string getDisplayName() {
		return I18N.GetString(displayName);
	}

	/// <summary>
	/// Yields the untranslated display name key, the same key that getDisplayName passes to I18N.
	/// </summary>
	public IEnumerable<object> extractString() {
		yield return displayName;
	}
}
