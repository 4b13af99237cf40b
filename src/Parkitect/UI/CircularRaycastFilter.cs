/*
 * Accepts a UI raycast only when the screen point, converted into this RectTransform's local
 * space, lies within circleSize of the local origin at the pivot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CircularRaycastFilter : MonoBehaviour, ICanvasRaycastFilter {	

		public float circleSize;

		public bool IsRaycastLocationValid (Vector2 sp, Camera eventCamera) {
			Vector2 position;

			RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)this.transform, sp, eventCamera, out position);
			var magnitude = position.magnitude;
		
			return magnitude <= circleSize;
		}
	}
}
