/*
 * Rectangular keep-out zone given by this RectTransform, with flags naming which of its edges
 * windows must stay beyond. resolveCollision tests the window's titlebar and adds side margins.
 * pushOut tests the whole window and also keeps the move on screen. For each flagged edge the
 * window crosses, an offset back past that edge is computed. If any flagged edge is not crossed,
 * the window stays put. Only one axis of the offset is applied.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class WindowCollisionResolverRect : WindowCollisionResolver
    {
        [EnumFlags] public CollidingEdges collidingEdges;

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

            // The window has to cross every flagged edge. One edge it is already clear of cancels
            // the whole move.
            bool shouldApplyOffset = true;
            Vector2 offset = new Vector2();

            Vector3[] tbWorldVector3 = new Vector3[4];
            windowFrame.windowTitlebar.rectTransform.GetWorldCorners(tbWorldVector3);

            Vector3[] thisWorldVector3 = new Vector3[4];
            rectTransform.GetWorldCorners(thisWorldVector3);
            if ((collidingEdges & CollidingEdges.Top) != 0)
            {
                if (tbWorldVector3[0].y < thisWorldVector3[1].y)
                {
                    // For example, with the zone top at 200 and the titlebar bottom at 180,
                    // offset.y is 20, which lifts the titlebar onto the edge.
                    offset.y = thisWorldVector3[1].y - tbWorldVector3[0].y;
                }
                else
                {
                    shouldApplyOffset = false;
                }
            }

            if ((collidingEdges & CollidingEdges.Bottom) != 0)
            {
                // When both Top and Bottom are flagged, this overwrites offset.y. Likewise, Left
                // overwrites Right below.
                if (tbWorldVector3[1].y > thisWorldVector3[0].y)
                {
                    offset.y = thisWorldVector3[0].y - tbWorldVector3[1].y;
                }
                else
                {
                    shouldApplyOffset = false;
                }
            }

            if ((collidingEdges & CollidingEdges.Right) != 0)
            {
                // The titlebar's right edge has to sit 30 scaled units right of the zone's right
                // edge. For example, at scale 1 with the zone right at 300 and the titlebar right
                // at 310, offset.x is 300 − 310 + 30 = 20.
                if (tbWorldVector3[2].x < thisWorldVector3[2].x + 30 * this.transform.lossyScale.x)
                {
                    offset.x = thisWorldVector3[2].x - tbWorldVector3[2].x + 30 * this.transform.lossyScale.x;
                }
                else
                {
                    shouldApplyOffset = false;
                }
            }

            if ((collidingEdges & CollidingEdges.Left) != 0)
            {
                // Same as Right, but with a 15 unit margin to the left of the zone's left edge.
                if (tbWorldVector3[0].x > thisWorldVector3[0].x - 15 * this.transform.lossyScale.x)
                {
                    offset.x = thisWorldVector3[0].x - tbWorldVector3[0].x - 15 * this.transform.lossyScale.x;
                }
                else
                {
                    shouldApplyOffset = false;
                }
            }

            if (!shouldApplyOffset) return;

            // Keeps the smaller move, so the shortest way out is taken: (20, 50) becomes (20, 0).
            // On a tie the x part is dropped.
            if (Mathf.Abs(offset.x) < Mathf.Abs(offset.y))
            {
                offset.y = 0;
            }
            else
            {
                offset.x = 0;
            }

            windowFrame.transform.position += new Vector3(offset.x, offset.y);
        }

        public override void pushOut(UIWindowFrame windowFrame)
        {
            // Whole-window version without margins. Right tests the window's left edge against the
            // zone's right edge, and Left tests the window's right edge against the zone's left
            // edge.
            bool shouldApplyOffset = true;
            Vector2 offset = new Vector2();

            Vector3[] worldVector3 = new Vector3[4];
            windowFrame.rectTransform.GetWorldCorners(worldVector3);

            Vector3[] thisWorldVector3 = new Vector3[4];
            rectTransform.GetWorldCorners(thisWorldVector3);
            if ((collidingEdges & CollidingEdges.Top) != 0)
            {
                if (worldVector3[0].y < thisWorldVector3[1].y)
                {
                    offset.y = thisWorldVector3[1].y - worldVector3[0].y;
                }
                else
                {
                    shouldApplyOffset = false;
                }
            }

            if ((collidingEdges & CollidingEdges.Bottom) != 0)
            {
                if (worldVector3[1].y > thisWorldVector3[0].y)
                {
                    offset.y = thisWorldVector3[0].y - worldVector3[1].y;
                }
                else
                {
                    shouldApplyOffset = false;
                }
            }

            if ((collidingEdges & CollidingEdges.Right) != 0)
            {
                if (worldVector3[1].x < thisWorldVector3[2].x)
                {
                    offset.x = thisWorldVector3[2].x - worldVector3[1].x;
                }
                else
                {
                    shouldApplyOffset = false;
                }
            }

            if ((collidingEdges & CollidingEdges.Left) != 0)
            {
                if (worldVector3[2].x > thisWorldVector3[0].x)
                {
                    offset.x = thisWorldVector3[0].x - worldVector3[2].x;
                }
                else
                {
                    shouldApplyOffset = false;
                }
            }

            if (!shouldApplyOffset) return;

            // An axis is dropped when moving along it would put the window's edge below 0 or
            // beyond Screen.width or Screen.height.
            if (worldVector3[1].x + offset.x < 0 || worldVector3[2].x + offset.x > Screen.width)
            {
                offset.x = 0;
            }

            if (worldVector3[0].y + offset.y < 0 || worldVector3[1].y + offset.y > Screen.height)
            {
                offset.y = 0;
            }

            // Keeps the smaller non-zero part, and keeps the other part if the smaller one is
            // zero. For example, (10, 40) becomes (10, 0), while (0, 40) stays (0, 40).
            if (Mathf.Abs(offset.x) < Mathf.Abs(offset.y))
            {
                if (offset.x != 0)
                    offset.y = 0;
            }
            else if (offset.y != 0)
                offset.x = 0;

            windowFrame.transform.position += new Vector3(offset.x, offset.y);
        }
    }
}
