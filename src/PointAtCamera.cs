/*
 * Turns the object toward the main camera every frame.
 */
using UnityEngine;

public class PointAtCamera : MonoBehaviour
{
	private void Update()
	{
		base.transform.LookAt(Camera.main.transform.position, Camera.main.transform.up);
	}
}
