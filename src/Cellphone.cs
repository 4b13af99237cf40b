/*
 * A tool item that forwards flash animation to the FlashLight on its own object, found in Awake.
 */
using UnityEngine;

public class Cellphone : ToolItem
{
	private FlashLight flashLight;

	protected override void Awake()
	{
		base.Awake();
		flashLight = GetComponent<FlashLight>();
	}

	public void animateFlash()
	{
		flashLight.animateFlash();
	}
}
