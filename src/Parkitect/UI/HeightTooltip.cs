/*
 * A world tooltip that, while canScale is set, grows to full size only when the mouse is within 50
 * px of its world point and otherwise shrinks toward zero, pulling its screen offset in with it.
 * Without canScale it stays at full size and full offset.
 */
using UnityEngine;

namespace Parkitect.UI {
	public class HeightTooltip : WorldTooltip {

		protected override void Awake() {
			base.Awake();
			screenOffset = Vector3.up * 10f;

		}
		
		protected override void Start() {
			base.Start();
			// Records the 10-unit offset length set in Awake, as the full offset distance.
			offsetDistance = screenOffset.magnitude;
		}

		public void enableButHide() {
			// Shown at zero scale, so it can grow in once the mouse comes near.
			targetScale = Vector3.zero;
			showInstantly();
		}

		protected override void LateUpdate() {
			if(canScale) {
				float screenDistance = ((Vector2) Input.mousePosition - (Vector2) Camera.main.WorldToScreenPoint(worldPosition)).sqrMagnitude;
				if(screenDistance < 50 * 50) {
					mouseScale = 1f;
				} else {
					mouseScale = 0f;
				}
				// Eases toward 1 or 0 by the fraction 5 × real delta time each frame.
				targetScale = Vector3.Lerp(targetScale, Vector3.one * mouseScale, Time.unscaledDeltaTime * 5f);


				if(!isAnimating) transform.localScale = targetScale;
				// The 0.01 floor keeps the offset from reaching zero, since a zero vector would
				// normalize to zero and lose its direction for good.
				screenOffset = Mathf.Max(0.01f, mouseScale) * offsetDistance * screenOffset.normalized;
			} else {
				targetScale = Vector3.one;
				transform.localScale = targetScale;
				screenOffset = offsetDistance * screenOffset.normalized;
			}

			base.LateUpdate();
		}

		private float mouseScale;
		private float offsetDistance;
		public bool canScale = true;
	}
}
