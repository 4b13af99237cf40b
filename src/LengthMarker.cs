/*
 * Shows a span of grid cells as a label with the inclusive cell count, two mirrored bar halves and
 * a border at each end, all laid out around the marker's origin.
 */
using TMPro;
using UnityEngine;

public class LengthMarker : MonoBehaviour
{
	public GameObject length1;
	public GameObject length2;
	public GameObject border1;
	public GameObject border2;
	public TextMeshPro text;

	public void setLength(float start, float end)
	{
		var diff = Mathf.Abs(end - start);

		// The marker is hidden when start and end coincide.
		this.gameObject.SetActive(diff != 0);

		// Example: start 2, end 5 gives diff 3 and realLength 4 cells. Each bar half is scaled to
		// 1.6 (0.8 shorter overall), and the borders sit at x = -2 and x = 2.
		var realLength = diff + 1;
		var length = realLength - 0.8f;
		text.text = realLength.ToString();

		//update length
		Vector3 scale = length1.transform.localScale;
		scale.x = length / 2f;
		length1.transform.localScale = scale;
		// The negated x scale mirrors the second bar half so it extends in the opposite direction.
		scale.x = -scale.x;
		length2.transform.localScale = scale;

		//update position
		Vector3 localPosition = length2.transform.localPosition;
		localPosition.x = realLength / 2f;
		length2.transform.localPosition = localPosition;
		border2.transform.localPosition = localPosition;
		localPosition.x = -localPosition.x;
		length1.transform.localPosition = localPosition;
		border1.transform.localPosition = localPosition;
	}
}
