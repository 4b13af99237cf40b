/*
 * Lets the player recolour a vehicle ride's cars with a colour-picker button, and hides the tab
 * when the ride has no car colours. A picker edit becomes a VehicleRideChangeCarColorsCommand
 * carrying the whole palette. When the ride reports that all car colours changed, the
 * parameterless overload reloads the palette from the ride.
 */
using UnityEngine;

namespace Parkitect.UI {
    public class VehicleRideColorsPanel : ObjectInfoTab<Attraction> {
        [SerializeField] private ColorPickerButton vehicleColorPickerButton;
        [SerializeField] private RectTransform vehicleColorsPanel;

        private VehicleRide vehicleRide;

        protected bool hasCarColors = false;

        public override void setObject(Attraction attraction) {
            base.setObject(attraction);

            this.vehicleRide = attraction as VehicleRide;
            vehicleColorPickerButton.OnColorChanged += onCarColorsChanged;
        }

        protected override void onShow() {
            base.onShow();
            var hasColors = updateColorsUI();
            gameObject.SetActive(hasColors);
            vehicleRide.OnAllCarColorsChanged += onCarColorsChanged;
        }

        protected override void onHide() {
            base.onHide();
            vehicleRide.OnAllCarColorsChanged -= onCarColorsChanged;
        }

        private void onCarColorsChanged() {
            updateColorsUI();
        }

        /// <summary>
        /// Null or empty carColors hides the colour section; the result is also kept in
        /// hasCarColors for subclasses.
        /// </summary>
        protected virtual bool updateColorsUI() {
            if (vehicleRide.carColors != null && vehicleRide.carColors.Length > 0) {
                vehicleColorPickerButton.setPalette(vehicleRide.carColors);
                this.vehicleColorsPanel.gameObject.SetActive(true);
                hasCarColors = true;
                return true;
            }

            this.vehicleColorsPanel.gameObject.SetActive(false);
            hasCarColors = false;

            return false;
        }

        /// <summary>
        /// The changed index is not used; the full palette is copied into a new array and sent, so
        /// the command replaces every car colour.
        /// </summary>
        private void onCarColorsChanged(int index) {
            Color[] colors = new Color[vehicleColorPickerButton.length];

            vehicleColorPickerButton.copyColorsTo(colors);

            CommandController.Instance.addCommand<VehicleRideChangeCarColorsCommand>(new VehicleRideChangeCarColorsCommand(vehicleRide, colors));
        }
    }
}
