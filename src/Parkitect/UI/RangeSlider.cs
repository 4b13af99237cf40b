/*
 * Implements a horizontal two-handle slider whose selected interval minValue..maxValue stays
 * inside the allowed range rangeMinValue..rangeMaxValue. The public setters clamp their input and
 * keep min ≤ max. minValue, maxValue and set raise onValueChanged when the selection actually
 * changes. Each ends by calling updateVisuals, which places the handles and the fill by anchors
 * taken from the normalized values. OnPointerDown picks the handle to move and records a grab
 * offset. OnDrag then goes through updateDrag, which turns the pointer's x within the left
 * handle's parent into a normalized value. Range changes re-run set so the current selection is
 * clamped again.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Parkitect.UI
{
    /// <summary>
    /// a slider with a minimum and maximum selected value
    /// </summary>
    public class RangeSlider : UnityEngine.UI.Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        /// <summary>
        /// The payload is the new (minValue, maxValue) pair.
        /// </summary>
        [Serializable]
        public class RangeSliderEvent : UnityEvent<float, float> {}

        [SerializeField] private RectTransform _fillRect;
        [SerializeField] private RectTransform _leftHandleRect;
        [SerializeField] private RectTransform _rightHandleRect;

        /// <summary>
        /// These are serialized backing fields. Writing them directly skips the clamping, the event
        /// and updateVisuals, which the matching properties perform.
        /// </summary>
        [Space] [SerializeField]
        public float _minValue = 0;
        
        [SerializeField]
        public float _maxValue = 1f;
        
        [Space] [SerializeField]
        public float _rangeMinValue = 0;
        
        [SerializeField]
        public float _rangeMaxValue = 1f;

        [Space] [SerializeField] 
        public RangeSliderEvent onValueChanged = new RangeSliderEvent();

        /// <summary>
        /// This is the track whose width maps pointer x to 0..1. It is taken from the left handle's
        /// parent in OnEnable and in the leftHandleRect setter.
        /// </summary>
        private RectTransform handleSlideArea;

        public RectTransform fillRect
        {
            get { return this._fillRect; }
            set
            {
                if (this._fillRect == value)
                    return;
                this._fillRect = value;
                this.updateVisuals();
            }
        }
        
        public RectTransform leftHandleRect
        {
            get { return this._leftHandleRect; }
            set
            {
                if (this._leftHandleRect == value)
                    return;
                this._leftHandleRect = value;
                // Both handles are dragged against this left handle's parent.
                this.handleSlideArea = value == null ? null : value.parent as RectTransform;
                this.updateVisuals();
            }
        }
        
        public RectTransform rightHandleRect
        {
            get { return this._rightHandleRect; }
            set
            {
                if (this._rightHandleRect == value)
                    return;
                this._rightHandleRect = value;
                this.updateVisuals();
            }
        }

        public float rangeMinValue
        {
            get
            {
                return this._rangeMinValue;
            }
            set
            {
                if(this._rangeMinValue.Equals(value))
                    return;

                this._rangeMinValue = value;

                // When the range minimum rises above the maximum, the maximum is pulled up with
                // it, and set then clamps the selection again. For example, with range 0..1 and
                // selection 0.2..0.5, setting rangeMinValue to 0.3 gives selection 0.3..0.5 and
                // fires the event.
                if(this._rangeMaxValue < this._rangeMinValue)
                    this._rangeMaxValue = this._rangeMinValue;

                this.set(this._minValue, this._maxValue);
                
                this.updateVisuals();
            }
        }
        
        public float rangeMaxValue
        {
            get
            {
                return this._rangeMaxValue;
            }
            set
            {
                if(this._rangeMaxValue.Equals(value))
                    return;

                this._rangeMaxValue = value;

                // When the maximum drops below the minimum, the minimum is pulled down to match.
                if(this._rangeMinValue > this._rangeMaxValue)
                    this._rangeMinValue = this._rangeMaxValue;
                
                this.set(this._minValue, this._maxValue);
                
                this.updateVisuals();
            }
        }
        
        public float minValue
        {
            get
            {
                return this._minValue;
            }
            set
            {
                // The value is clamped before the equality test, so an out-of-range value that
                // clamps to the current minimum fires nothing.
                value = this.clamp(value);
                
                if(this._minValue.Equals(value))
                    return;

                this._minValue = value;

                // Pushing min past max carries max along. With selection 0.2..0.5 in range 0..1,
                // setting 0.8 yields 0.8..0.8 and a single event.
                if (this._maxValue < this._minValue)
                    this._maxValue = this._minValue;
                
                if(this.onValueChanged != null)
                    this.onValueChanged.Invoke(this._minValue, this._maxValue);

                this.updateVisuals();
            }
        }
        
        public float maxValue
        {
            get
            {
                return this._maxValue;
            }
            set
            {
                value = this.clamp(value);
                
                if(this._maxValue.Equals(value))
                    return;

                this._maxValue = value;

                // This mirrors the minValue rule: a max below min drags min down.
                if (this._minValue > this._maxValue)
                    this._minValue = this._maxValue;
                
                if(this.onValueChanged != null)
                    this.onValueChanged.Invoke(this._minValue, this._maxValue);

                this.updateVisuals();
            }
        }

        public float normalizedMinValue
        {
            get
            {
                // A collapsed range, with both ends approximately equal, reports 0.
                if (Mathf.Approximately(this.rangeMinValue, this.rangeMaxValue))
                    return 0;

                // For example, range 10..20 with minValue 12.5 gives 0.25.
                return Mathf.InverseLerp(this.rangeMinValue, this.rangeMaxValue, this.minValue);
            }
            set
            {
                // The 0..1 value is mapped back into the range and goes through minValue, so
                // clamping, ordering and the event all apply.
                this.minValue = Mathf.Lerp(this.rangeMinValue, this.rangeMaxValue, value);
            }
        }
        
        public float normalizedMaxValue
        {
            get
            {
                if (Mathf.Approximately(this.rangeMinValue, this.rangeMaxValue))
                    return 0;

                return Mathf.InverseLerp(this.rangeMinValue, this.rangeMaxValue, this.maxValue);
            }
            set
            {
                this.maxValue = Mathf.Lerp(this.rangeMinValue, this.rangeMaxValue, value);
            }
        }
        
        public void set(float min, float max)
        {
            // Both ends are clamped before the comparison, and a change to either end fires one
            // event.
            min = this.clamp(min);
            max = this.clamp(max);
            
            if(this._minValue.Equals(min) && this._maxValue.Equals(max))
                return;

            this._minValue = min;
            this._maxValue = max;

            // Only max is adjusted when the pair is reversed: set(0.7, 0.3) in range 0..1 stores
            // 0.7..0.7.
            if (this._maxValue < this._minValue)
                this._maxValue = this._minValue;
                
            if(this.onValueChanged != null)
                this.onValueChanged.Invoke(this._minValue, this._maxValue);

            this.updateVisuals();
        }

        /// <summary>
        /// Sets both range ends at once. A reversed pair always raises the maximum to the minimum,
        /// so setRange(5, 2) gives 5..5.
        /// </summary>
        public void setRange(float min, float max)
        {
            if(this._rangeMinValue.Equals(min) && this._rangeMaxValue.Equals(max))
                return;

            this._rangeMinValue = min;
            this._rangeMaxValue = max;

            if(this._rangeMaxValue < this._rangeMinValue)
                this._rangeMaxValue = this._rangeMinValue;

            // Clamps the current selection to the new range and fires onValueChanged if that moves
            // it.
            this.set(this._minValue, this._maxValue);
            
            // The layout is refreshed even when set returned early, because the same values now
            // map to new normalized positions.
            this.updateVisuals();
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!this.mayDrag(eventData))
            {
                return;
            }

            this.updateDrag(eventData, eventData.pressEventCamera);
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // With the drag threshold off, the handle follows the pointer from the first pixel of
            // movement.
            eventData.useDragThreshold = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // This assumes _leftHandleRect is assigned, and the slide area must be known before
            // any drag.
            this.handleSlideArea = this._leftHandleRect.parent as RectTransform;
            this.updateVisuals();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            
            // Inactive sliders skip the layout pass; OnEnable performs it when they come back.
            if (!this.IsActive())
            {
                return;
            }
            
            this.updateVisuals();
        }

        bool isDraggingMax = false;   // true = max, false = min 

        /// <summary>
        /// Holds the pointer position inside the grabbed handle, in that handle's local space.
        /// updateDrag subtracts it so the handle keeps its grab point instead of snapping its pivot
        /// to the pointer.
        /// </summary>
        Vector2 offset;
        
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!this.mayDrag(eventData))
            {
                return;
            }

            //figure out which handle was grabbed
            var dstToLeft = (eventData.position - new Vector2(this._leftHandleRect.position.x, this._leftHandleRect.position.y)).sqrMagnitude;
            // Squared screen distances are enough to tell which handle is nearer.
            var dstToRight = (eventData.position - new Vector2(this._rightHandleRect.position.x, this._rightHandleRect.position.y)).sqrMagnitude;

            this.isDraggingMax = dstToRight < dstToLeft;

            // Stacked handles can't be told apart by distance, so the one with room to move is
            // taken. In the left half the max handle is dragged, and in the right half the min
            // handle.
            if (this.minValue.Equals(this.maxValue))
                this.isDraggingMax = this.normalizedMinValue < 0.5f;
            
            // Retargets the Selectable's transition graphic to the chosen handle's Image before
            // base.OnPointerDown applies the pressed state.
            this.targetGraphic = this.isDraggingMax ? this._rightHandleRect.GetComponent<UnityEngine.UI.Image>() : this._leftHandleRect.GetComponent<UnityEngine.UI.Image>();
            
            base.OnPointerDown(eventData);

            // calculate offset to center of the relevant handle to get smooth dragging
            var selectedHandleRect = this.isDraggingMax ? this._rightHandleRect : this._leftHandleRect;
            // A press on the handle itself only records the offset and doesn't move the handle. A
            // press elsewhere on the track reaches updateDrag and moves the chosen handle to the
            // pointer.
            if (selectedHandleRect != null && RectTransformUtility.RectangleContainsScreenPoint(selectedHandleRect, eventData.position, eventData.enterEventCamera))
            {
                Vector2 localMousePos;
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(selectedHandleRect, eventData.position, eventData.pressEventCamera, out localMousePos))
                {
                    this.offset = localMousePos;
                    return;
                }
            }

            this.updateDrag(eventData, eventData.pressEventCamera);
        }

        /// <summary>
        /// Only left-button presses on an active, interactable slider move the handles.
        /// </summary>
        bool mayDrag(PointerEventData eventData) => this.IsActive() && this.IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

        private void updateDrag(PointerEventData eventData, Camera cam)
        {
            if (!(this.handleSlideArea != null))
                return;

            if (this.handleSlideArea.rect.size.x <= 0)
                return;

            Vector2 localMousePos;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    handleSlideArea, eventData.position, cam, out localMousePos))
                return;
            
            // Shifts the point so x counts from the slide area's left edge, because rect.position
            // is the rect's lower-left corner relative to its pivot.
            localMousePos -= handleSlideArea.rect.position;

            // offset is in order to avoid jerky and possibly inaccurate movement
            var val = Mathf.Clamp01((localMousePos - this.offset).x / this.handleSlideArea.rect.size.x);
            // For example, width 200 and shifted x 60 with offset x 10 give 0.25, so in range 0..8
            // the dragged handle moves to 2.
            if (this.isDraggingMax)
                this.normalizedMaxValue = val;
            else
                this.normalizedMinValue = val;
        }
        
        private void updateVisuals()
        {
            // update handles
            Vector2 anchorMin = Vector2.zero;
            Vector2 anchorMax = Vector2.one;

            // Each handle's anchors are equal in x at its normalized value and span 0..1 in y, so
            // the handle sits at that fraction of its parent's width at full height.
            anchorMin.x = anchorMax.x = this.normalizedMinValue;
            if (this._leftHandleRect != null)
            {
                this._leftHandleRect.anchorMin = anchorMin;
                this._leftHandleRect.anchorMax = anchorMax;
            }
            
            anchorMin.x = anchorMax.x = this.normalizedMaxValue;
            if (this._rightHandleRect != null)
            {
                this._rightHandleRect.anchorMin = anchorMin;
                this._rightHandleRect.anchorMax = anchorMax;
            }

            // update fill image
            if (this._fillRect != null)
            {
                // The fill keeps its own vertical anchors and only stretches horizontally between
                // the two handle fractions.
                anchorMin = this._fillRect.anchorMin;
                anchorMax = this._fillRect.anchorMax;

                anchorMin.x = this.normalizedMinValue;
                anchorMax.x = this.normalizedMaxValue;
                
                this._fillRect.anchorMin = anchorMin;
                this._fillRect.anchorMax = anchorMax;
            }
        }

        private float clamp(float value)
        {
            // Assumes rangeMin ≤ rangeMax, which the range setters enforce.
            return Mathf.Clamp(value, this._rangeMinValue, this._rangeMaxValue);
        }
    }
}
