/*
 * Screen-space icon pinned over a thought's world location. setThought stores the location and
 * picks the emotion icon. Start moves the marker onto the world overlay, and each LateUpdate
 * re-projects the point. Clicking it opens the thinking person's info window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI    {

public class PersonThoughtMarker : MonoBehaviour
{
	[SerializeField] Image icon;

	[System.NonSerialized] private Vector3 position;
	private Thought thought;
	
	private void Start()
	{
		transform.SetParent(UIWorldOverlayController.Instance.transform, false);
		updatePosition();
	}

	private void LateUpdate()
	{
		updatePosition();
	}

	private void updatePosition()
	{
		Vector3 screenPos = Camera.main.WorldToScreenPoint(position);
		// Scales down the camera-distance z that WorldToScreenPoint returns.
		screenPos.z /= 100f;
		transform.position = screenPos;
	}

	public void setThought(Thought thought)
	{
		this.thought = thought;

		this.position = thought.location;
		// The emotion enum value indexes the icon array directly.
		icon.sprite = ScriptableSingleton<UIAssetManager>.Instance.thoughtEmotionIcons[(int)thought.visibleEmotion];
	}

	public void onClick()
	{
		if (thought != null && thought.person != null)
		{
			thought.person.onOpenInfoWindow();
		}
	}
}

}
