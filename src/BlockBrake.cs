/*
 * Brake segment whose Awake also sets isBlockBrake after the base trim-brake setup.
 */
using Parkitect.UI;
using UnityEngine;

public class BlockBrake: Brake {
	protected override void Awake() {
		base.Awake();
		isBlockBrake = true;
	}
}
