/*
 * Extends the vehicle color panel with a track color picker for tracked rides that have track
 * colors. updateColorsUI widens the base result so the section shows if either set of colors
 * exists. onShow and onHide manage the track color subscription, and a picker edit queues a
 * command holding a copy of the palette.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class TrackedRideColorsPanel : VehicleRideColorsPanel
	{
		[SerializeField] private ColorPickerButton trackColorPickerButton;
		[SerializeField] private RectTransform trackColorsPanel;

		private TrackedRide trackedRide;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);
			
			this.trackedRide = attraction as TrackedRide;
			
			// The picker handler is hooked only when track colors exist; the same check gates
			// showing and subscribing.
			if(trackedRide.trackColors != null && trackedRide.trackColors.Length > 0)
			{
				this.trackColorPickerButton.OnColorChanged += this.onTrackColorsChanged;
			}
		}

		protected override bool updateColorsUI()
		{
			bool showSection = base.updateColorsUI();
		
			// If the base returns false and there are 3 track colors, the result is true. With no
			// track colors the picker is hidden and the base result is returned unchanged.
			if(trackedRide.trackColors != null && trackedRide.trackColors.Length > 0)
			{
				this.trackColorPickerButton.gameObject.SetActive(true);
				showSection = true;
			}
			else
				this.trackColorPickerButton.gameObject.SetActive(false);

			return showSection;
		}

		protected override void onShow()
		{
			base.onShow();
			
			if (trackedRide.trackColors != null && trackedRide.trackColors.Length > 0)
			{
				this.updateTrackColorsUI();
				this.trackedRide.OnTrackColorsChanged += this.updateTrackColorsUI;
			}
		}

		protected override void onHide()
		{
			base.onHide();

			// This is removed unconditionally, which has no effect when onShow never subscribed
			// it.
			this.trackedRide.OnTrackColorsChanged -= this.updateTrackColorsUI;
		}
		
		private void onTrackColorsChanged(int index)
		{
			// The picker's colors are copied into a new array sized to its length, so the command
			// holds its own palette.
			Color[] newColors = new Color[trackColorPickerButton.length];
			trackColorPickerButton.copyColorsTo(newColors);

			TrackedRideChangeTrackColorsCommand command = new TrackedRideChangeTrackColorsCommand(trackedRide, newColors);
			CommandController.Instance.addCommand(command);
		}

		private void updateTrackColorsUI()
		{
			this.trackColorPickerButton.setPalette(this.trackedRide.trackColors);
		}
	}
}
