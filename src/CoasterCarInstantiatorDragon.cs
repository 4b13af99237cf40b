/*
 * Gives the first two cars and the last two cars of a train their own prefabs, and leaves the
 * middle cars to the base choice.
 */
using UnityEngine;

public class CoasterCarInstantiatorDragon : CoasterCarInstantiator {
	public Vehicle tailVehicleGO;
	public Vehicle leadVehicleGO;
	public Vehicle rearVehicleGO;

	/// <summary>
	/// The checks run in order, so in a two-car train car 1 gets the lead prefab, not the rear or
	/// the tail prefab.
	/// </summary>
	public override Vehicle getVehicleGO(int carNumber, int trainLength) {
		if (carNumber == 0) {
			return frontVehicleGO;
		} else if (carNumber == 1) {
			return leadVehicleGO;
		} else if (carNumber == trainLength - 2) {
			return rearVehicleGO;
		} else if (carNumber == trainLength - 1) {
			return tailVehicleGO;
		}

		return base.getVehicleGO(carNumber, trainLength);
	}
}
