/*
 * A product shop whose sign turns at fifteen degrees per second.
 */
using UnityEngine;

public class InfoKiosk : ProductShop
{
	public Transform sign;

	private void Update()
	{
		sign.Rotate(Vector3.up, 15f * Time.deltaTime);
	}
}
