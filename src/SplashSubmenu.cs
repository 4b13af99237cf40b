/*
 * Submenu that hides itself when the left or right mouse button is pressed outside its rectangle.
 */
using UnityEngine;

public class SplashSubmenu : MonoBehaviour
{
	private RectTransform rectTransform;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	private void Update()
	{
		if ((Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) && !RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition))
		{
			base.gameObject.SetActive(value: false);
		}
	}
}
