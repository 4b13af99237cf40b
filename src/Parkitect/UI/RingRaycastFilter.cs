/*
 * Lets UI raycasts hit this rect only within a ring around its pivot, between innerCircleSize and
 * outerCircleSize.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class RingRaycastFilter : MonoBehaviour, ICanvasRaycastFilter {

        public float innerCircleSize;
        public float outerCircleSize;
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) {
            Vector2 local;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, sp, eventCamera, out local);
            float d = local.sqrMagnitude;
            // Squared values avoid a square root. For example, radii 10 and 20 accept the local
            // point (12, 5), since d = 169.
            return d >= innerCircleSize*innerCircleSize && d <= outerCircleSize*outerCircleSize;
            
        }
    }
}
