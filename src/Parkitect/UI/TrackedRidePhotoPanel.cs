/*
 * Shows and edits a tracked ride's photo price, and shows the tab only while the ride has ride
 * cameras. updatingPhotoPrice makes onChangePhotoPrice ignore changes while the panel writes the
 * field itself, so only user edits issue a TrackedRideChangePhotoPriceCommand. Price changes on
 * the ride return through onPhotoPriceChanged.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI {
    public class TrackedRidePhotoPanel : ObjectInfoTab<Attraction> {

        [SerializeField]
        UIUnitInputField priceInputField;

        private bool updatingPhotoPrice = false;

        private TrackedRide trackedRide;

        public override void setObject(Attraction attraction) {
            base.setObject(attraction);

            trackedRide = attraction as TrackedRide;

            // The flag stays set only while the stored price is written into the field.
            updatingPhotoPrice = true;
            priceInputField.setValue(trackedRide.photoPrice);
            updatingPhotoPrice = false;
            
            trackedRide.onPhotoPriceChanged += onPhotoPriceChanged;
            trackedRide.onRideCameraAdded += onRideCameraAddedOrRemoved;
            trackedRide.onRideCameraRemoved += onRideCameraAddedOrRemoved;
            updateSettingVisibility();
        }

        /// <summary>
        /// Unsubscribes from the object held by the tab, not from the field.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            var trackedRide = getObject() as TrackedRide;
            if (trackedRide != null && trackedRide != null) {
                trackedRide.onPhotoPriceChanged -= onPhotoPriceChanged;
                trackedRide.onRideCameraAdded -= onRideCameraAddedOrRemoved;
                trackedRide.onRideCameraRemoved -= onRideCameraAddedOrRemoved;
            }
        }

        private void onRideCameraAddedOrRemoved(RideCamera rideCamera) {
            updateSettingVisibility();
        }

        private void updateSettingVisibility() {
            // Checked again each time a ride camera is added or removed.
            gameObject.SetActive(trackedRide.hasRideCameras());
        }

        public void onChangePhotoPrice(float photoPrice) {
            if (updatingPhotoPrice) {
                return;
            }

            CommandController.Instance.addCommand<TrackedRideChangePhotoPriceCommand>(new TrackedRideChangePhotoPriceCommand(getObject() as TrackedRide, photoPrice));
        }
        
        private void onPhotoPriceChanged() {
            updatingPhotoPrice = true;
            priceInputField.setValue((getObject() as TrackedRide).photoPrice);
            updatingPhotoPrice = false;
        }
    }
}
