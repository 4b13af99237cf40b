/*
 * List row for one attraction: shows its customized name, pans the camera to it on focus, and on
 * delete only raises onRemoveAttraction, leaving removal to the handlers.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class AttractionEntry : MonoBehaviour
{
	public delegate void OnRemoveAttractionHandler(Attraction attraction);

	[SerializeField]
	private TextMeshProUGUI attractionName;

	public Attraction attraction { get; private set; }

	public event OnRemoveAttractionHandler onRemoveAttraction;

	public void Initialize(Attraction attraction)
	{
		this.attraction = attraction;
		updateAttractionInfo();
	}

	private void updateAttractionInfo()
	{
		// The name is read once, in Initialize; later renames are not shown.
		attractionName.text = attraction.getCustomizedName();
	}

	public void onFocusAttraction()
	{
		GameController.Instance.cameraController.panTo(attraction.getCameraFocusPoint());
	}

	public void onDeleteAttraction()
	{
		this.onRemoveAttraction?.Invoke(attraction);
	}
}
