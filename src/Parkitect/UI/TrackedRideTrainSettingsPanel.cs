/*
 * Extends the vehicle settings tab with a train-length slider for tracked rides. The slider's
 * minimum comes from the vehicle instantiator and its maximum from the track, and both are
 * refreshed when the car type, train count or train settings may have changed. User moves of the
 * slider issue a VehicleRideChangeTrainLengthCommand. The ride's OnTrainLengthChanged event then
 * writes the resulting length back into the slider and label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
    public class TrackedRideTrainSettingsPanel : VehicleRideVehicleSettingsPanel {
        [SerializeField] private RectTransform trainLengthPanel;
        [SerializeField] private Slider trainLengthSlider;
        [SerializeField] private TextMeshProUGUI trainLengthText;

        private TrackedRide trackedRide;

        public override void setObject(Attraction attraction) {
            base.setObject(attraction);
            trackedRide = attraction as TrackedRide;

            updateCanChangeTrainLength();
        }

        protected override void onShow() {
            base.onShow();
            if (trackedRide != null) {
                // Runtime listeners are removed before the range and value are set, so these
                // changes don't reach onTrainLengthChanged(float), and repeated shows don't
                // register the listener twice; it is added back last.
                trainLengthSlider.onValueChanged.RemoveAllListeners();
                updateMinTrainLengthUI();
                updateMaxTrainLengthUI();

                updateTrainLengthUI();
                
                trackedRide.OnTrainSettingsMightHaveChanged += onTrainSettingsMightHaveChanged;
                trackedRide.lapsSettings.OnValueChanged += onTrainSettingsMightHaveChanged;
                trackedRide.OnTrainLengthChanged += onTrainLengthChanged;

                trainLengthSlider.onValueChanged.AddListener(onTrainLengthChanged);
            }
        }

        protected override void onHide() {
            base.onHide();
            if (trackedRide != null) {
                trackedRide.OnTrainSettingsMightHaveChanged -= onTrainSettingsMightHaveChanged;
                trackedRide.lapsSettings.OnValueChanged -= onTrainSettingsMightHaveChanged;
                trackedRide.OnTrainLengthChanged -= onTrainLengthChanged;
            }
        }

        private void onTrainSettingsMightHaveChanged() {
            updateMinTrainLengthUI();
            updateMaxTrainLengthUI();
            updateMaxTrainCountUI();
        }

        protected override void updateCanModify() {
            base.updateCanModify();
            // The length can't be changed while the ride is open.
            trainLengthSlider.interactable = !trackedRide.isOpened();
        }

        protected override void onCarTypeChanged() {
            base.onCarTypeChanged();
            updateCanChangeTrainLength();
            updateMinTrainLengthUI();
            updateMaxTrainLengthUI();
        }

        /// <summary>
        /// The panel is hidden when a train can hold only one car or the minimum equals the
        /// maximum, leaving nothing to choose.
        /// </summary>
        private void updateCanChangeTrainLength() {
            if (trackedRide.getVehicleInstantiator().maxTrainLength == 1
                || trackedRide.getVehicleInstantiator().minTrainLength == trackedRide.getVehicleInstantiator().maxTrainLength) {
                trainLengthPanel.gameObject.SetActive(false);
                return;
            }
            
            trainLengthPanel.gameObject.SetActive(true);
        }

        protected override void onTrainCountChanged() {
            base.onTrainCountChanged();
            updateMaxTrainLengthUI();
        }

        /// <summary>
        /// Truncates to int and ignores a value equal to the current length, e.g. 3.0 while
        /// trainLength is 3 issues no command.
        /// </summary>
        public void onTrainLengthChanged(float value) {
            var intValue = (int) value;
            if (intValue == trackedRide.trainLength) {
                return;
            }

            CommandController.Instance.addCommand<VehicleRideChangeTrainLengthCommand>(new VehicleRideChangeTrainLengthCommand(trackedRide, intValue));
        }
        
        /// <summary>
        /// Handler for the ride's event. The maximum train count is refreshed as well, since it is
        /// updated whenever the train length changes.
        /// </summary>
        private void onTrainLengthChanged() {
            updateTrainLengthUI();
            updateMaxTrainCountUI();
            updateTrainLengthLabel();
        }

        private void updateTrainLengthUI() {
            trainLengthSlider.value = trackedRide.trainLength;
            updateTrainLengthLabel();
        }

        private void updateMinTrainLengthUI() {
            trainLengthSlider.minValue = trackedRide.getVehicleInstantiator().minTrainLength;
            updateTrainLengthLabel();
        }

        private void updateMaxTrainLengthUI() {
            trainLengthSlider.maxValue = trackedRide.Track.calculateMaxTrainLength();
            updateTrainLengthLabel();
        }

        /// <summary>
        /// Shows the value against the maximum, e.g. "4 / 7".
        /// </summary>
        private void updateTrainLengthLabel() {
            trainLengthText.text = trainLengthSlider.value.ToString() + " / " +
                                   trainLengthSlider.maxValue.ToString();
        }
    }
}
