/*
 * Moves a window when its titlebar is dragged. Pressing brings the window to front, unless a modal
 * window blocks it, and records the press point in titlebar space. Each left-button drag shifts
 * the window by the pointer's offset from that point. The shift snaps its edges to other windows
 * within snapDistance, and the window is then clamped to the screen. Releasing runs the collision
 * resolvers and saves the window settings, and a right-button release also closes a closable
 * window.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class UIWindowTitlebar : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
	{
		public RectTransform rectTransform { get; private set; }

		private UIWindowFrame uiWindow;

		/// <summary>
		/// The titlebar moves with the window, so this local point stays under the cursor, and each
		/// OnDrag applies only the movement since the previous one.
		/// </summary>
		private Vector2 pointerDownLocalPosition;

		private bool isBeingDragged;

		//snapping distance in pixels
		private const float snapDistance = 5;

		private void Awake()
		{
			this.rectTransform = this.GetComponent<RectTransform>();
			this.uiWindow = this.GetComponentInParent<UIWindowFrame>();
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			isBeingDragged = true;
			UIWindowsController.Instance.requestBringWindowToFront(this.uiWindow);
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position,
				 eventData.pressEventCamera, out pointerDownLocalPosition);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			isBeingDragged = false;
            UIWindowsController.Instance.resolveWindowCollisions(uiWindow);
			uiWindow.saveSettings();

			// The close happens after the position has been saved.
			if (eventData.button == PointerEventData.InputButton.Right && uiWindow.windowSettings.closable)
				uiWindow.close();
		}

		public void OnDrag(PointerEventData eventData)
		{
			// A drag counts only with the left button and only after a press on this titlebar.
			if (!isBeingDragged || eventData.button != PointerEventData.InputButton.Left)
				return;

			Vector2 localPointerPosition;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position,
				 eventData.pressEventCamera, out localPointerPosition);

			// GetWorldCorners fills the array as 0 bottom-left, 1 top-left, 2 top-right, 3
			// bottom-right, and the snap tests below index corners in that order.
			var offsetTitlebarSpace = localPointerPosition - pointerDownLocalPosition;
            var worldCorners = new Vector3[4];
            uiWindow.rectTransform.GetWorldCorners(worldCorners);
            var otherWorldCorners = new Vector3[4];

            var windows = UIWindowsController.Instance.getWindows();

            for (var i = 0; i < windows.Count; i++)
            {
                if (windows[i] == uiWindow) continue;
                windows[i].rectTransform.GetWorldCorners(otherWorldCorners);

                // This is the gap from this window's left edge to the other window's right edge.
                var distance = otherWorldCorners[3].x - worldCorners[0].x;

                // Horizontal snapping applies only when the two windows overlap vertically: this
                // window's top must be above the other's bottom, and its bottom below the other's
                // top.
                if (!(worldCorners[1].y <= otherWorldCorners[3].y) &&
                     !(worldCorners[3].y >= otherWorldCorners[1].y))
                {
                    // The snap holds only while the pointer is less than 7.5 units (1.5 ×
                    // snapDistance) from the press point on this axis. For example, a gap of 3
                    // sets the shift to 3, so the edges touch; dragging further lets the window
                    // go.
                    if (Mathf.Abs(distance) < snapDistance &&
                         Mathf.Abs(pointerDownLocalPosition.x - localPointerPosition.x) < snapDistance * 1.5f)
                    {
                        offsetTitlebarSpace.x = distance;
                    }

                    // This is the gap from this window's right edge to the other window's left
                    // edge.
                    distance = otherWorldCorners[0].x - worldCorners[3].x;

                    if (Mathf.Abs(distance) < snapDistance &&
                         Mathf.Abs(pointerDownLocalPosition.x - localPointerPosition.x) < snapDistance * 1.5f)
                    {
                        offsetTitlebarSpace.x = distance;
                    }
                }

                // Vertical snapping needs horizontal overlap. Windows that lie fully side by side
                // skip it.
                if (worldCorners[3].x <= otherWorldCorners[0].x ||
                     worldCorners[0].x >= otherWorldCorners[3].x) continue;

                // This is the gap from this window's bottom to the other window's top.
                distance = otherWorldCorners[1].y - worldCorners[3].y;

                if (Mathf.Abs(distance) < snapDistance &&
                     Mathf.Abs(pointerDownLocalPosition.y - localPointerPosition.y) < snapDistance * 1.5f)
                {
                    offsetTitlebarSpace.y = distance;
                }

                // This is the gap from this window's top to the other window's bottom.
                distance = otherWorldCorners[3].y - worldCorners[1].y;

                if (Mathf.Abs(distance) < snapDistance &&
                     Mathf.Abs(pointerDownLocalPosition.y - localPointerPosition.y) < snapDistance * 1.5f)
                {
                    offsetTitlebarSpace.y = distance;
                }
            }

            // When several windows are within reach, the last one in the list decides the snapped
            // axis.
            uiWindow.rectTransform.anchoredPosition += offsetTitlebarSpace;
			uiWindow.limitToScreenBounds();
		}
	}
}
