/*
 * A screen-space handle that raises or lowers a height one step at a time. Subclasses supply the
 * base world position, the current height, its limits, the step size and the setter. Each
 * LateUpdate animates the icon and a pulsing ring, runs the drag logic while the left button is
 * held, and places the handle above the current top, shifted by the pending drag. A left press
 * shows the height text and the guide line and starts dragging; a left release clears the pending
 * drag and hides them again. Once the mouse is at least one step's screen distance from the top,
 * one step is applied and the pending drag restarts from the new top.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class AbstractHeightHandle : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
    {
        [SerializeField] private Image icon;
        [SerializeField] private RectTransform ring;
        [SerializeField] private bool alwaysShowText = false;
        [SerializeField] private float animationAdditionalHeight = 10f;
        
        private RectTransform rectTransform;
        private HeightLineDrawer heightLineDrawer;
        private UIWorldSpaceText heightText;
        /// <summary>
        /// Pending drag in screen pixels, from the top's screen position to the mouse; dividing by
        /// getWorldSize turns it into a fraction of one step.
        /// </summary>
        private float dragAmount; //screenHeight
        private bool isDragging;
        /// <summary>
        /// Base icon height in UI units that the bounce animation adds to; Awake sets it again.
        /// </summary>
        private float defaultHeight = 40;
        /// <summary>
        /// Height last written to the always-visible text, so that text is only rebuilt when the
        /// height actually changes.
        /// </summary>
        private float appliedHeight;
        private Image ringImage;
        /// <summary>
        /// Ring animation phase, running from 0 to 1 and then wrapping back to 0.
        /// </summary>
        private float pulse;
        
        
        protected abstract Vector3 getBasePosition();
        protected abstract float getStepSize();
        protected abstract float getHeight();
        protected abstract float getMinHeight();
        protected abstract float getMaxHeight();
        protected abstract void setHeight(float height);

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Parented to the world overlay canvas without keeping its world position.
            rectTransform.SetParent(UIWorldOverlayController.Instance.rectTransform, false);
            defaultHeight = 40f;

            heightText = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiWorldSpaceTextGO);
            // Text is visible from the start only with alwaysShowText; otherwise it appears only
            // while dragging.
            heightText.gameObject.SetActive(alwaysShowText);

            heightLineDrawer = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.heightLineDrawerGO);
            heightLineDrawer.gameObject.SetActive(false);

            ringImage = ring.GetComponent<Image>();
        }

        private Vector3 getTop()
        {
            return getBasePosition() + Vector3.up * getHeight();
        }

        private void LateUpdate()
        {
            Vector2 size = icon.rectTransform.sizeDelta;
            // Real time is used, so the bounce also runs while the game is paused; |sin(4t)|
            // repeats every π/4 ≈ 0.79 s, moving between defaultHeight and defaultHeight +
            // animationAdditionalHeight.
            size.y = defaultHeight + animationAdditionalHeight * Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * 4));
            icon.rectTransform.sizeDelta = size;
            
            if (isDragging)
            {
                // Drag runs before updatePosition, so the handle shows this frame's pending drag
                // and any step just applied.
                OnDrag();
            }

            updatePosition();

            if (alwaysShowText && appliedHeight != getHeight())
            {
                updateHeightText();
                appliedHeight = getHeight();
            }

            // Pulse grows by 0.5 per real second, so one ring cycle lasts 2 s: alpha falls from 1
            // to 0 while the ring grows by up to 4 units on each side, then the phase resets.
            pulse = Mathf.Clamp01(pulse + Time.unscaledDeltaTime * 0.5f);
            var color = ringImage.color;
            color.a = 1f - pulse;
            ringImage.color = color;

            var pulseOffset = new Vector2(pulse * 4, pulse * 4);
            ring.offsetMin = -pulseOffset;
            ring.offsetMax = pulseOffset;

            if (pulse >= 1f)
            {
                pulse = 0;
            }
        }

        protected void updatePosition()
        {
            // Pending pixels become world height as dragAmount / worldSize * step; with worldSize
            // 40 px, step 1 and a 20 px drag, the handle sits 0.5 units above the top. Depth is
            // divided by 100 before the overlay position is set.
            var screenPosition = Camera.main.WorldToScreenPoint(getBasePosition() + Vector3.up * (getHeight() + dragAmount / getWorldSize() * getStepSize()));
            screenPosition.z /= 100f; 
                
            rectTransform.position = screenPosition;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the left button starts a drag; other buttons are ignored.
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            
            if (!alwaysShowText)
            {
                heightText.gameObject.SetActive(true);
            }
            
            heightLineDrawer.gameObject.SetActive(true);
            
            updateHeightText();

            isDragging = true;
        }
        
        public void OnPointerUp(PointerEventData eventData)
        {
            
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            
            // Clearing the pending drag snaps the handle back to the applied height on the next
            // updatePosition.
            dragAmount = 0f;
            if (!alwaysShowText)
            {
                heightText.gameObject.SetActive(false);
            }
            heightLineDrawer.gameObject.SetActive(false);
            isDragging = false;
        }

        /// <summary>
        /// Called from LateUpdate every frame while isDragging, not by the event system. It
        /// recomputes the pending drag from the mouse each time rather than adding to it.
        /// </summary>
        public void OnDrag()
        {
            Vector3 handleTop = getTop();
            Vector3 handleTopScreenPosition = Camera.main.WorldToScreenPoint(handleTop);

            float worldSize = getWorldSize();

            // Positive when the mouse is above the top, negative below it.
            dragAmount = Input.mousePosition.y - handleTopScreenPosition.y;

            // At a limit, a drag pushing further past it is zeroed, so no step is tried and the
            // guide line collapses onto the top.
            if (getHeight() <= getMinHeight() && dragAmount < 0)
            {
                dragAmount = 0f;
            }
            
            if (getHeight() >= getMaxHeight() && dragAmount > 0)
            {
                dragAmount = 0f;
            }
            
            // Guide line runs from the top to the pending drag point, scaled by the screen size of
            // one step.
            heightLineDrawer.setPoints(handleTop + Vector3.up * dragAmount / worldSize, handleTop);

            // Below one step's screen distance nothing is applied yet. For example, with worldSize
            // 30 px and the mouse 45 px above the top, one step up is applied and the next frame
            // measures again from the new top.
            if (Mathf.Abs(dragAmount) < worldSize)
            {
                return;
            }

            // Direction comes from the mouse against the top on screen, so at most one step is
            // applied per frame, however far the mouse is.
            int sign = 0;
            if (Input.mousePosition.y > handleTopScreenPosition.y)
            {
                sign = 1;
            }
            else
            {
                sign = -1;
            }
            
            setHeight(getHeight() + getStepSize() * sign);

            // After a step the guide line is collapsed to a single point until the next frame
            // draws it again.
            heightLineDrawer.setPoints(Vector3.zero, Vector3.zero);
            dragAmount = 0f;
            
            updateHeightText();
        }

        /// <summary>
        /// Text is placed at the top and shows the raw height value.
        /// </summary>
        private void updateHeightText()
        {
            heightText.rectTransform.position = getTop();
            heightText.rectTransform.ForceUpdateRectTransforms();
            heightText.text.text = getHeight().ToString();
        }

        private void OnDestroy()
        {
            // No cleanup while the game is quitting.
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }
            
            Destroy(heightText.gameObject);
            Destroy(heightLineDrawer.gameObject);
        }

        /// <summary>
        /// Screen pixels covered by one step at the current top, never less than 20 px. This keeps
        /// far or flat views from needing tiny mouse moves, and keeps the divisions in
        /// updatePosition and OnDrag off zero.
        /// </summary>
        private float getWorldSize()
        {
            //clamp to a minimum size
            return Mathf.Max(20f, 
                Vector3.Distance(
                    Camera.main.WorldToScreenPoint(getTop() + Vector3.up * getStepSize()), 
                    Camera.main.WorldToScreenPoint(getTop())
                )
            );
        }
    }
}
