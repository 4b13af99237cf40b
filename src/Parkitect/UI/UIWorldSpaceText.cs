/*
 * Text shown in world space. On Awake it reparents itself under UIWorldSpaceController and
 * registers there, and every LateUpdate it turns to face along the main camera's yaw. On destroy
 * it unregisters, except while the game is quitting.
 */
using UnityEngine;
using TMPro;

namespace Parkitect.UI
{
	public class UIWorldSpaceText : MonoBehaviour
	{
		public TextMeshProUGUI text;

		protected CanvasGroup canvasGroup;
		public RectTransform rectTransform { get; private set; }

		protected virtual void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();

			rectTransform = GetComponent<RectTransform>();
			// Passing false keeps the local position, rotation and scale rather than the world
			// ones.
			rectTransform.SetParent(UIWorldSpaceController.Instance.rectTransform, false);

			// Runs after SetParent, so the controller's child count already includes this text.
			UIWorldSpaceController.Instance.onAddWorldSpaceUI();

			updatePosition();
		}

		protected virtual void OnDestroy()
		{
			if (GameController.Instance.isQuittingGame)
				return;

			UIWorldSpaceController.Instance.onRemoveWorldSpaceUI();
		}

		protected virtual void LateUpdate()
		{
			updatePosition();
		}

		protected virtual void updatePosition()
		{
			var euler = this.rectTransform.eulerAngles;
			// Only yaw changes: it becomes the camera yaw minus the snap angle setting, and the
			// other axes are kept. For example, a camera yaw of 90 with a snap angle of 45 gives
			// 45.
			euler.y = Camera.main.transform.eulerAngles.y - Settings.Instance.cameraRotationSnapAngle;
			this.rectTransform.eulerAngles = euler;
		}
	}
}
