/*
 * Shows an angle as tooltip text and moves a handle image around a circle to point along it. The
 * text shows the size of the angle after normalizing to ±180, so 270 becomes -90 and reads "90°".
 * The extra 270° puts angle 0 at the bottom of the circle (cos 270° = 0, sin 270° = -1).
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class AngleTooltip : WorldTooltip {
		[SerializeField] private Image handle;
		private float handleRadius;

		protected override void Awake() {
			base.Awake();
			screenOffset = Vector3.up * 35f;
			handleRadius = handle.transform.localPosition.magnitude;
		}

		public void setData(Vector3 worldPosition, float angle) {
			float angle2 = MathUtility.normalizeAngle180(angle);
			setData(worldPosition, Mathf.Abs(angle2).ToString() + "°");
			var rad = (angle + 270) * Mathf.Deg2Rad;
			var x = handleRadius * Mathf.Cos(rad);
			var y = handleRadius * Mathf.Sin(rad);
			handle.rectTransform.localPosition = new Vector3(x, y, 0);
		}
	}
}
