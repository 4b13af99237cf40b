/*
 * Gives the last car of any train longer than one car a separate rear prefab when one is set;
 * every other case uses the base choice.
 */
using UnityEngine;

public class CoasterCarInstantiatorFrontMiddleBack : CoasterCarInstantiator {
	public Vehicle rearVehicleGO;

	public override Vehicle getVehicleGO(int carNumber, int trainLength) {
		if (trainLength > 1 && carNumber == trainLength - 1 && rearVehicleGO != null) {
			return rearVehicleGO;
		}

		return base.getVehicleGO(carNumber, trainLength);
	}
}
