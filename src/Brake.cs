/*
 * Straight segment that marks itself as a trim brake once base Awake has run.
 */
using Parkitect.UI;
using UnityEngine;

public class Brake: Straight4 {
	protected override void Awake() {
		base.Awake();
		isTrimBrake = true;
	}
}
