/*
 * Circular keep-out zone centred on this transform, with a world radius of radius × lossyScale.x.
 * One point of the window is tested: a titlebar corner in resolveCollision, or a corner of the
 * whole window in pushOut. If that point lies inside the circle, the window is pushed straight
 * away from the centre until the point sits on the edge. The point is chosen by which pair of
 * edges is flagged, and with no matching pair nothing happens.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class WindowCollisionResolverCircle : WindowCollisionResolver
    {
        [EnumFlags]
        public CollidingEdges collidingEdges;
        public float radius;

        [System.Flags]
        public enum CollidingEdges
        {
            Top = 1,
            Left = 2,
            Bottom = 4,
            Right = 8,
        }

        public override void resolveCollision(UIWindowFrame windowFrame)
        {
            if (windowFrame.windowTitlebar == null) return;

            Vector3[] tbWorldVector3 = new Vector3[4];
            windowFrame.windowTitlebar.rectTransform.GetWorldCorners(tbWorldVector3);

            Vector3 collisionCenter = Vector3.zero;
            // The pairs are tested in this order, so Bottom+Right wins when more flags are set.
            // Right pairs use the titlebar corner 30 units to the left, and left pairs use it 15
            // units to the right.
            if ((collidingEdges & CollidingEdges.Bottom) != 0 && (collidingEdges & CollidingEdges.Right) != 0)
                collisionCenter = tbWorldVector3[2] - Vector3.right * 30;
            else if ((collidingEdges & CollidingEdges.Bottom) != 0 && (collidingEdges & CollidingEdges.Left) != 0)
                collisionCenter = tbWorldVector3[1] + Vector3.right * 15;
            else if ((collidingEdges & CollidingEdges.Top) != 0 && (collidingEdges & CollidingEdges.Right) != 0)
                collisionCenter = tbWorldVector3[3] - Vector3.right * 30;
            else if ((collidingEdges & CollidingEdges.Top) != 0 && (collidingEdges & CollidingEdges.Left) != 0)
                collisionCenter = tbWorldVector3[0] + Vector3.right * 15;
            else
                return;

            Vector3 offset = collisionCenter - this.rectTransform.position;
            // For example, with radius 100 and scale 1, a point 60 from the centre moves 40
            // outward. A point exactly at the centre has a zero offset, whose normalized value is
            // zero, so it does not move.
            var unsignedMagnitude = this.radius * this.transform.lossyScale.x - offset.magnitude;
            if (unsignedMagnitude > 0f)
            {
                windowFrame.transform.position += offset.normalized * unsignedMagnitude;
            }
        }

        public override void pushOut(UIWindowFrame windowFrame)
        {
            // A frame without a titlebar is left alone here as well, even though only whole-window
            // corners are used.
            if (windowFrame.windowTitlebar == null) return;

            Vector3[] worldVector3 = new Vector3[4];
            windowFrame.rectTransform.GetWorldCorners(worldVector3);

            Vector3 collisionCenter = Vector3.zero;
            // Maps pairs to corners: Bottom+Right uses top-left, Bottom+Left uses top-right,
            // Top+Right uses bottom-left and Top+Left uses bottom-right.
            if ((collidingEdges & CollidingEdges.Bottom) != 0 && (collidingEdges & CollidingEdges.Right) != 0)
                collisionCenter = worldVector3[1];
            else if ((collidingEdges & CollidingEdges.Bottom) != 0 && (collidingEdges & CollidingEdges.Left) != 0)
                collisionCenter = worldVector3[2];
            else if ((collidingEdges & CollidingEdges.Top) != 0 && (collidingEdges & CollidingEdges.Right) != 0)
                collisionCenter = worldVector3[0];
            else if ((collidingEdges & CollidingEdges.Top) != 0 && (collidingEdges & CollidingEdges.Left) != 0)
                collisionCenter = worldVector3[3];
            else
                return;

            var offset = collisionCenter - this.rectTransform.position;
            var unsignedMagnitude = this.radius * this.transform.lossyScale.x - offset.magnitude;
            if (unsignedMagnitude > 0f)
            {
                windowFrame.transform.position += offset.normalized * unsignedMagnitude;
            }
        }
    }
}
