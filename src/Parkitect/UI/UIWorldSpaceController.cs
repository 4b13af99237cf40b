/*
 * Parent for world-space UI elements that keeps itself and the world-space UI camera active only
 * while at least one element is under it. Elements report adding and removing themselves through
 * the two public methods.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class UIWorldSpaceController : MonoBehaviour
	{
		public static UIWorldSpaceController Instance;

		public RectTransform rectTransform { get; private set; }

		void Awake()
		{
            if (Instance != null)
                Debug.LogError("There already is an existing UIWorldSpaceController instance!");
            Instance = this;
			rectTransform = GetComponent<RectTransform>();

			// Starts inactive when it has no children.
			gameObject.SetActive(rectTransform.childCount > 0);
		}

		public void onAddWorldSpaceUI()
		{
			// Called after the child is parented, so a count above 0 includes the new element.
			CameraControllerWorldSpaceUI.Instance.gameObject.SetActive(rectTransform.childCount > 0);

			onChildCountChanged();
		}

		public void onRemoveWorldSpaceUI()
		{
			// Called while the leaving child is still counted, so 1 means it was the last one, and
			// the camera and this object turn off.
			CameraControllerWorldSpaceUI.Instance.gameObject.SetActive(rectTransform.childCount > 1);

			onChildCountChanged();
		}

		private void onChildCountChanged()
		{
			// Mirrors the camera object's active state.
			gameObject.SetActive(CameraControllerWorldSpaceUI.Instance.gameObject.activeSelf);
		}
	}
}
