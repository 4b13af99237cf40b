/*
 * Turns the object every frame so that its forward axis points along the park's current wind
 * direction.
 */
using UnityEngine;


public class DecoRotateIntoWind : DecoAnimator
{
	protected override void applyAnimation() {
		this.transform.forward = GameController.Instance.park.weatherController.windDirection;
	}
}
