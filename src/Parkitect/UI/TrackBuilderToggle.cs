/*
 * Track builder toggle that adds two hooks to the standard click. A left click on a toggle that is
 * already on raises OnConfirmClick instead of toggling. Any click that actually flips isOn raises
 * OnHasBeenChangedThroughClick. setAvailability ties interactability and the tooltip's
 * cannot-build reasons to a TrackOptionAvailability.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class TrackBuilderToggle : Toggle
    {
        private TrackBuilderTooltip tooltip;

        public delegate void OnConfirmClickHandler();
        public event OnConfirmClickHandler OnConfirmClick;

        public delegate void OnHasBeenChangedThroughClickHandler();
        public event OnHasBeenChangedThroughClickHandler OnHasBeenChangedThroughClick;

        protected override void Awake()
        {
            base.Awake();

            tooltip = GetComponent<TrackBuilderTooltip>();
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (!IsInteractable())
                return;

            // Captured before the base click so that only clicks which really change isOn raise
            // the change event.
            bool wasOnBefore = isOn;

            // if is active toggle we want to confirm the selection
            if (eventData.button == PointerEventData.InputButton.Left && isOn && OnConfirmClick != null)
            {
                OnConfirmClick();
                return;
            }

            base.OnPointerClick(eventData);
            if (this.isOn != wasOnBefore && OnHasBeenChangedThroughClick != null)
            {
                OnHasBeenChangedThroughClick();
            }
        }

        /// <summary>
        /// Called after the toggle has been invisible for a frame to remove the highlighting.
        /// </summary>
        public void hideState()
        {
            graphic.canvasRenderer.SetAlpha(0f);
        }

        public void setAvailability(TrackOptionAvailability availability, bool setOffIfUnavailable = true)
        {
            // Unavailable options stay clickable when the global allow-impossible flag is set.
            interactable = availability.isAvailable || Global.ALLOW_IMPOSSIBLE_TRACKBUILDER_SEGMENTS;
            if (setOffIfUnavailable)
                isOn &= interactable;

            if (tooltip != null)
                tooltip.cantBuildReasons = availability.getNotAvailableReasons();
        }
    }
}
