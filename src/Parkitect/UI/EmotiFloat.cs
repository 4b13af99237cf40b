/*
 * An icon on the world overlay that follows a world point on screen while the point rises and the
 * icon fades, destroying itself once fully transparent. Per real second, alpha drops by 0.2 and
 * the point climbs 0.2 units, so from full alpha it lasts 5 s and rises 1 unit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class EmotiFloat : MonoBehaviour {
		public Image icon;
		public Vector3 position;

		private CanvasGroup canvasGroup;

		void Awake() {
			canvasGroup = GetComponent<CanvasGroup>();
			icon = GetComponent<Image>();
		}

		void Start() {
			transform.SetParent(UIWorldOverlayController.Instance.transform, false);
			updatePosition();
		}

		void LateUpdate() {
			updatePosition();
			float delta = Time.unscaledDeltaTime / 5f;
			canvasGroup.alpha -= delta;
			position.y += delta;
			if (canvasGroup.alpha <= 0f) {
				Destroy(gameObject);
			}

		}

		void updatePosition() {
			transform.position = Camera.main.WorldToScreenPoint(position);
		}
	}
}
