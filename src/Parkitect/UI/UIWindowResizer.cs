/*
 * Corner drag handle that turns pointer drags into resize calls on its UIWindowFrame and switches
 * the cursor to the resize shape while it is in use. A press stores the pointer's local position,
 * and each drag event then passes the new pointer offset from that stored point to resize, with
 * any axis the window can't resize zeroed. The cursor changes only from default to resize or back
 * from resize to default, so other cursor types are left alone.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class UIWindowResizer : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
    {
        /// <summary>
        /// The frame whose resize() is called. It must be assigned, because OnDrag reads its
        /// windowSettings.
        /// </summary>
        public UIWindowFrame uiWindow;
        private Vector2 pointerDownLocalPosition;
        private RectTransform rectTransform;
        private bool isHovered;
        /// <summary>
        /// isDragging keeps the resize cursor shown when the pointer leaves the handle mid-drag.
        /// </summary>
        private bool isDragging;

        private void Awake()
        {
            this.rectTransform = this.GetComponent<RectTransform>();
        }

        private void OnDestroy()
        {
            if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.RESIZE)
            {
                ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
            }
        }

        /// <summary>
        /// Disabling the handle, for example when the frame minimizes or closes, resets the cursor
        /// so it doesn't stay in the resize shape.
        /// </summary>
        private void OnDisable()
        {
            if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.RESIZE)
            {
                ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
            }

            if (this.isHovered)
            {
                this.isHovered = false;
                this.isDragging = false;
            }
        }


        public void OnPointerDown(PointerEventData eventData)
        {
            // Records where inside the handle the pointer was pressed; drag deltas are measured
            // against this point.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform,
                eventData.position,
                eventData.pressEventCamera,
                out this.pointerDownLocalPosition);
            this.isDragging = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 localPointerPosition;
            Vector2 position = eventData.position;
            // The pointer is clamped to the screen so dragging past an edge doesn't keep resizing.
            position.x = Mathf.Clamp(position.x, 0.0f, (float) Screen.width);
            position.y = Mathf.Clamp(position.y, 0.0f, (float) Screen.height);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform, position,
                eventData.pressEventCamera, out localPointerPosition);

            // resize adds this delta to the current size on each call. Because the offset is
            // measured in the handle's current local space, the handle is assumed to move along
            // with the resized frame.
            Vector2 deltaSize = localPointerPosition - this.pointerDownLocalPosition;

            if ((this.uiWindow.windowSettings.resizeability & UIWindowSettings.Resizeability.Horizontal) == 0)
            {
                deltaSize.x = 0;
            }

            if ((this.uiWindow.windowSettings.resizeability & UIWindowSettings.Resizeability.Vertical) == 0)
            {
                deltaSize.y = 0;
            }

            this.uiWindow.resize(deltaSize);
            this.isDragging = true;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Switches to the resize cursor only from the default cursor, so a cursor set by
            // another tool is kept.
            if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.DEFAULT)
            {
                ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.RESIZE);
            }

            this.isHovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!this.isDragging)
            {
                if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.RESIZE)
                {
                    ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
                }
            }

            this.isHovered = false;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            this.isDragging = false;
            if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.RESIZE)
            {
                ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
            }
        }
    }
}
