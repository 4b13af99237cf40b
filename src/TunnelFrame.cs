using UnityEngine;

/// <summary>
/// This class is part of the prefab for a tunnel frame
/// inside this prefab, there are child game objects which represent the frame
/// this class enables to scale and adjust these child frame game objects
/// </summary>
public class TunnelFrame : MonoBehaviour
{
	//child game objects to be scaled and adjusted
	public GameObject cornerBottomLeft;
	public GameObject cornerBottomRight;
	public GameObject cornerTopLeft;
	public GameObject cornerTopRight;

	public GameObject edgeRight;
	public GameObject edgeLeft;
	public GameObject edgeTop;
	public GameObject edgeBottom;

	public GameObject[] quads;

	public void setSize(float width, float height)
	{
		// Child pieces are unit-sized; edges stretch along one axis only so corners keep their
		// shape.
		edgeRight.transform.localScale = new Vector3(1, height, 1);
		edgeLeft.transform.localScale = new Vector3(1, height, 1);
		edgeTop.transform.localScale = new Vector3(width, 1, 1);
		edgeBottom.transform.localScale = new Vector3(width, 1, 1);

		// Offset by (width-1)/2 so a 1-unit piece's outer face lies at the frame edge; width 5
		// places side pieces at x = ±2.
		edgeRight.transform.localPosition = new Vector3((width-1)/2, 0, 0);
		edgeLeft.transform.localPosition = new Vector3(-(width-1)/2, 0, 0);
		// Bottom sits at y = 0, so the top edge goes up by height-1; height 3 gives y = 2.
		edgeTop.transform.localPosition = new Vector3(0, height-1, 0);

		cornerBottomLeft.transform.localPosition = new Vector3(-(width-1)/2, 0, 0);
		cornerBottomRight.transform.localPosition = new Vector3((width-1)/2, 0, 0);
		cornerTopLeft.transform.localPosition = new Vector3(-(width-1)/2, height-1, 0);
		cornerTopRight.transform.localPosition = new Vector3((width-1)/2, height-1, 0);

		foreach (GameObject quad in quads)
		{
			// Fill quads cover the whole opening and so take the full width and height.
			quad.transform.localScale = new Vector3(width, height, 1);
		}
	}
}
