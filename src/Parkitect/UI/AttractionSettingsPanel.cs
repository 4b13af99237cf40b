/*
 * Shows and edits an attraction's operating settings: wait times, maintenance interval and budget,
 * safety, lift speed, fill-amount waiting, ride music and synchronized stations. setObject fills
 * the fill-amount dropdown. onShow pushes each current value into its control, rebuilds the
 * synchronized-station entries and subscribes to the attraction's change events. onHide destroys
 * the generated UI and removes those subscriptions. User edits arrive through the public
 * on...Changed handlers, which queue a command on CommandController only when the value differs.
 * The attraction's change event then refreshes the control through the matching update...UI
 * method.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AttractionSettingsPanel : ObjectInfoTab<Attraction>
    {
        [SerializeField] private MusicSettingsPanel musicSettingsPanel;
        [SerializeField] private UIUnitInputField maintenanceIntervalInput;
        [SerializeField] private PaletteGradient safetySliderColorPaletteGradient;
        [SerializeField] private Slider safetySlider;
        [SerializeField] private TextMeshProUGUI safetyLabel;
        [SerializeField] private UIUnitInputField minimumWaitTimeInput;
        [SerializeField] private RectTransform minimumWaitTimeContent;
        [SerializeField] private UIUnitInputField maximumWaitTimeInput;
        [SerializeField] private RectTransform maximumWaitTimeContent;
        [SerializeField] private TextMeshProUGUI additionalSafetyInfoText;
        [SerializeField] private JobStatusButton maintainButton;
        [SerializeField] private TMP_Dropdown fillAmountWaitDropdown;
        [SerializeField] private RectTransform synchronizedStationsContent;
        [SerializeField] private Slider chainLiftSpeedSlider;
        [SerializeField] private RectTransform chainLiftSpeedContent;
        [SerializeField] private TextMeshProUGUI chainLiftSpeedValue;
        [SerializeField] private Slider maintenanceBudgetSlider;
        [SerializeField] private TextMeshProUGUI maintenanceBudgetValue;

        /// <summary>
        /// Created lazily by updateSynchronizedStationsVisualization and destroyed and nulled in
        /// onHide, so at most one instance exists while the panel is shown.
        /// </summary>
        private SynchronizedStationsVisualization synchronizedStationsVisualization;

        /// <summary>
        /// Entry widgets per station controller, one per synchronized partner. The add handler
        /// fills it, the removal handler trims it, and onHide empties it.
        /// </summary>
        Dictionary<StationController, List<SynchronizedStationEntry>> stationControllerSynchronizationEntriesAssoc = new Dictionary<StationController, List<SynchronizedStationEntry>>();
        /// <summary>
        /// Entries made by onAddSynchronizedStation that have no partner station yet. They are
        /// destroyed and cleared as soon as any synchronized station is added.
        /// </summary>
        List<SynchronizedStationEntry> newEntries = new List<SynchronizedStationEntry>();

        override public void setObject(Attraction attraction)
        {
            base.setObject(attraction);

            // Options are appended in array order, so option index i stands for FillAmountWait
            // value i. updateFillAmountWaitUI and onFillAmountWaitChanged cast between the two
            // directly.
            var fillAmountWaitStrings = Attraction.GetFillAmountWaitStrings;
            for (int i = 0; i < fillAmountWaitStrings.Length; i++)
            {
                fillAmountWaitDropdown.options.Add(new TMP_Dropdown.OptionData(fillAmountWaitStrings[i]));
            }
            fillAmountWaitDropdown.interactable = attraction.canChangeFillAmountWait;
        }

        override protected void onShow()
        {
            base.onShow();
            var data = getObject();

            // If the attraction can't have a setting, its row is hidden instead of filled.
            if (data.canHaveMinimumWaitTime)
            {
                updateMinimumWaitTimeUI();
            }
            else
            {
                minimumWaitTimeContent.gameObject.SetActive(false);
            }

            if (data.canHaveMaximumWaitTime)
            {
                updateMaximumWaitTimeUI();
            }
            else
            {
                maximumWaitTimeContent.gameObject.SetActive(false);
            }

            if (data is TrackedRide tRide && tRide.canAdjustLiftSpeeds)
            {
                // The slider works in the stored speed times 3.6, and onChainLiftSpeedChanged
                // reverses this with 0.2777778. For example, min 2.5 and max 10.2 give 9 and
                // 36.72, ceiled to 37, so flooring and ceiling keep both stored limits inside the
                // slider's range.
                chainLiftSpeedSlider.minValue = Mathf.FloorToInt(tRide.minLiftSpeed * 3.6f);
                chainLiftSpeedSlider.maxValue = Mathf.CeilToInt(tRide.maxLiftSpeed * 3.6f);
                updateLiftSpeedUI();
            }
            else
            {
                chainLiftSpeedContent.gameObject.SetActive(false);
            }

            updateMaintenanceIntervalUI();
            updateMaintenanceBudgetUI();

            updateRideMusicUI();
            updateRideMusicVolumeUI();
            // The music panel's own events are subscribed here and removed in onHide, alongside
            // the attraction's events.
            musicSettingsPanel.OnSelectedSongChanged += onRideMusicChanged;
            musicSettingsPanel.OnSongVolumeChanged += onRideMusicVolumeChanged;

            updateFillAmountWaitUI();

            // Existing synchronizations are replayed through the same handler the add event uses,
            // so entries built now match those added later.
            foreach (var stationController in data.getStationControllers())
            {
                foreach (var synchronizedStation in stationController.getSynchronizedStations())
                {
                    onSynchronizedStationAddedUpdateUI(stationController, synchronizedStation);
                }
            }

            updateSafetyUI();
            // The first call creates the visualization. Later calls, from
            // OnSynchronizedStationsChanged, only refresh it.
            updateSynchronizedStationsVisualization();
            maintainButton.setJob(getObject().getMaintainAttractionJob());

            //register to various observable values
            getObject().OnSynchronizedStationsChanged += updateSynchronizedStationsVisualization;

            // Subscriptions come after the initial fill, and onHide removes exactly this set. A
            // handler added here without a matching removal would keep firing for a hidden panel.
            getObject().OnMinimumWaitTimeChanged += updateMinimumWaitTimeUI;
            getObject().OnMaximumWaitTimeChanged += updateMaximumWaitTimeUI;
            getObject().OnSafetyChanged.mainThreadEvent += updateSafetyUI;
            getObject().OnMaintainAttractionJobStarted.mainThreadEvent += maintainButton.setJob;
            getObject().OnMaintenanceBudgetChanged += updateMaintenanceBudgetUI;
            getObject().OnMaintenanceIntervalChanged += updateMaintenanceIntervalUI;

            getObject().OnFillAmountChanged += updateFillAmountWaitUI;

            getObject().OnRideMusicChanged += updateRideMusicUI;
            getObject().OnRideMusicVolumeChanged += updateRideMusicVolumeUI;

            getObject().OnSynchronizedStationAdded += onSynchronizedStationAddedUpdateUI;
            getObject().OnSynchronizedStationRemoved += onSynchronizedStationRemovedUpdateUI;

            // Lift-speed events exist only on TrackedRide, so this subscription is conditional,
            // and so is its removal in onHide.
            if (data is TrackedRide tRide2)
            {
                tRide2.OnLiftSpeedChanged += updateLiftSpeedUI;
            }
        }

        override protected void onHide()
        {
            base.onHide();

            // Destroying and nulling the visualization lets the next onShow create a fresh one.
            if (synchronizedStationsVisualization != null)
            {
                Destroy(synchronizedStationsVisualization.gameObject);
                synchronizedStationsVisualization = null;
            }

            // Entries are rebuilt from the attraction's stations when the panel is shown again.
            foreach (var entries in stationControllerSynchronizationEntriesAssoc.Values)
            {
                foreach (var entry in entries)
                {
                    // Skips entries whose objects are already destroyed.
                    if (entry != null && entry.gameObject != null)
                    {
                        Destroy(entry.gameObject);
                    }
                }
            }
            stationControllerSynchronizationEntriesAssoc.Clear();

            //deregister from various observable values
            getObject().OnSynchronizedStationsChanged -= updateSynchronizedStationsVisualization;

            getObject().OnMinimumWaitTimeChanged -= updateMinimumWaitTimeUI;
            getObject().OnMaximumWaitTimeChanged -= updateMaximumWaitTimeUI;
            getObject().OnSafetyChanged.mainThreadEvent -= updateSafetyUI;
            getObject().OnMaintainAttractionJobStarted.mainThreadEvent -= maintainButton.setJob;
            getObject().OnMaintenanceBudgetChanged -= updateMaintenanceBudgetUI;
            getObject().OnMaintenanceIntervalChanged -= updateMaintenanceIntervalUI;

            getObject().OnFillAmountChanged -= updateFillAmountWaitUI;

            getObject().OnRideMusicChanged -= updateRideMusicUI;
            getObject().OnRideMusicVolumeChanged -= updateRideMusicVolumeUI;
            musicSettingsPanel.OnSelectedSongChanged -= onRideMusicChanged;
            musicSettingsPanel.OnSongVolumeChanged -= onRideMusicVolumeChanged;

            getObject().OnSynchronizedStationAdded -= onSynchronizedStationAddedUpdateUI;
            getObject().OnSynchronizedStationRemoved -= onSynchronizedStationRemovedUpdateUI;

            if (getObject() is TrackedRide tRide)
            {
                tRide.OnLiftSpeedChanged -= updateLiftSpeedUI;
            }
        }

        private void updateSynchronizedStationsVisualization()
        {
            if (synchronizedStationsVisualization == null)
            {
                synchronizedStationsVisualization =
                    Instantiate(ScriptableSingleton<UIAssetManager>.Instance.synchronizedStationsVisualizationGO);
                synchronizedStationsVisualization.setAttraction(getObject());
            }
            else
            {
                synchronizedStationsVisualization.updateVisualization();
            }
        }

        private void updateMinimumWaitTimeUI()
        {
            minimumWaitTimeInput.setValue( getObject().minimumWaitTime );
        }

        private void updateMaximumWaitTimeUI()
        {
            maximumWaitTimeInput.setValue( getObject().maximumWaitTime );
        }

        /// <summary>
        /// Safety is redrawn every frame, not only on OnSafetyChanged, so the time since the last
        /// maintenance keeps advancing with park time.
        /// </summary>
        void Update()
        {
            updateSafetyUI();
        }

        private void updateSafetyUI()
        {
            // getSafety is used as a 0..1 fraction. It sets the slider's normalized position,
            // picks the fill colour from the gradient at that position, and becomes a rounded
            // percent label: 0.874 gives 87%.
            safetySlider.normalizedValue = getObject().getSafety();

            safetySlider.fillRect.GetComponent<UnityEngine.UI.Image>().color =
                safetySliderColorPaletteGradient.gradient.Evaluate( safetySlider.normalizedValue );
            safetyLabel.text = Mathf.RoundToInt(getObject().getSafety() * 100).ToString() + "%";

            string text = I18N.GetString("<b>Last issue:</b> {0}", getObject().getBreakReason());
            // The elapsed time is ParkInfo.ParkTime minus lastInspectionTime, formatted by
            // TextUtility.
            text += "\n" + I18N.GetString("<b>Last maintenance:</b> {0} ago", TextUtility.formatTime(ParkInfo.ParkTime - getObject().lastInspectionTime));

            additionalSafetyInfoText.text = text;
        }

        private void updateMaintenanceBudgetUI()
        {
            // The slider holds the budget times 4, so a budget of 0.75 puts it at 3.
            // onBudgetChanged divides by 4 again.
            maintenanceBudgetSlider.value = getObject().maintenanceBudget * 4;
            updateMaintenanceBudgetValueUI();
        }
        
        private void updateMaintenanceBudgetValueUI()
        {
            // Reads the slider rather than the attraction, which lets onBudgetChanged refresh the
            // label right after queuing its command.
            maintenanceBudgetValue.text = TextUtility.formatPercentage(maintenanceBudgetSlider.value/4, 0);
        }

        private void updateMaintenanceIntervalUI()
        {
            // The input shows the stored interval divided by 60, so 300 shows as 5.
            // onMaintenanceIntervalChanged multiplies back.
            maintenanceIntervalInput.setValue( getObject().maintenanceInterval / 60 );
        }

        private void updateFillAmountWaitUI()
        {
            // RefreshShownValue makes the dropdown's caption show the newly set option.
            fillAmountWaitDropdown.value = (int)getObject().fillAmountWait;
            fillAmountWaitDropdown.RefreshShownValue();
        }

        private void updateRideMusicUI()
        {
            musicSettingsPanel.setSelectedSong(getObject().rideMusicReferenceName);
        }

        private void updateRideMusicVolumeUI()
        {
            musicSettingsPanel.setVolume(getObject().rideMusicVolume);
        }

        public void onMaintenanceIntervalChanged(int maintenanceInterval)
        {
            // The entry is converted back to stored units before comparing, so an entry of 5
            // against a stored 300 queues nothing.
            maintenanceInterval *= 60;
            if (maintenanceInterval != getObject().maintenanceInterval)
            {
                CommandController.Instance.addCommand(new AttractionChangeMaintenanceIntervalCommand(this.getObject(), maintenanceInterval));
            }
        }

        public void onMinimumWaitTimeChanged(int waitingTime)
        {
            // A command is queued only when the value differs, so writing the current value back
            // into the control changes nothing.
            if (waitingTime != getObject().minimumWaitTime)
            {
                CommandController.Instance.addCommand(new AttractionChangeMinimumWaitTimeCommand(this.getObject(), waitingTime));
            }
        }

        public void onMaximumWaitTimeChanged(int waitingTime)
        {
            if (waitingTime != getObject().maximumWaitTime)
            {
                CommandController.Instance.addCommand(new AttractionChangeMaximumWaitTimeCommand(this.getObject(), waitingTime));
            }
        }

        public void onFillAmountWaitChanged(int optionIndex)
        {
            // Relies on setObject having added the dropdown options in enum order.
            var fillAmountWait = (Attraction.FillAmountWait) optionIndex;
            if (fillAmountWait != getObject().fillAmountWait)
            {
                CommandController.Instance.addCommand(new AttractionChangeFillAmountWaitCommand(this.getObject(), fillAmountWait));
            }
        }

        public void onChainLiftSpeedChanged(float value)
        {
            // Lift speed applies only to TrackedRide; for other attractions the slider does
            // nothing.
            var tRide = getObject() as TrackedRide;
            if (tRide == null)
            {
                return;
            }
            
            // 0.2777778 is 1/3.6 and undoes the slider scale: a slider value of 36 becomes a lift
            // speed of about 10.
            float newLiftSpeed = value * 0.2777778f;
            if (newLiftSpeed == tRide.liftSpeed)
            {
                return;
            }

            CommandController.Instance.addCommand(new TrackedRideChangeLiftSpeedCommand(tRide, newLiftSpeed));
            
            // The label is set at once from the computed speed. updateLiftSpeedUI sets it again
            // from the ride's value when OnLiftSpeedChanged fires.
            updateChainLiftSpeedLabel(newLiftSpeed);
        }

        public void updateLiftSpeedUI()
        {
            var tRide = getObject() as TrackedRide;
            if (tRide == null)
            {
                return;
            }

            // Rounded to a whole slider step: a lift speed of 10.2 gives 36.72, so the slider
            // shows 37.
            chainLiftSpeedSlider.value = Mathf.RoundToInt(tRide.liftSpeed * 3.6f);
            updateChainLiftSpeedLabel(tRide.liftSpeed);
        }

        private void updateChainLiftSpeedLabel(float liftSpeed)
        {
            if (getObject() as TrackedRide != null)
            {
                // Formats the stored speed, not the slider value.
                chainLiftSpeedValue.text = TextUtility.formatVelocity(liftSpeed, 0);
            }
        }

        public void onBudgetChanged(float level)
        {
            var budget = level / 4; //4 last item of maintenance budget values
            // For example, level 3 gives a budget of 0.75. The label then follows from the slider
            // immediately.
            if (budget != getObject().maintenanceBudget)
            {
                CommandController.Instance.addCommand(new AttractionChangeMaintenanceBudgetCommand(this.getObject(), budget));
                updateMaintenanceBudgetValueUI();
            }
        }

        public void onRideMusicChanged(Jukebox.IPlayableSong selectedSong)
        {
            if (selectedSong == null)
            {
                // Clearing the song happens only if music is set. setRideMusic(null) applies it
                // directly, and a command carrying null is also queued.
                if( getObject().rideMusicReferenceName != null )
                {
                    getObject().setRideMusic(null);
                    CommandController.Instance.addCommand(new AttractionChangeRideMusicCommand(getObject(), (string) null));
                }
                return;
            }

            // Songs are compared by reference name; an equal name queues nothing.
            if (!selectedSong.getReferenceName().Equals(getObject().rideMusicReferenceName))
            {
                CommandController.Instance.addCommand(new AttractionChangeRideMusicCommand(getObject(), selectedSong.getReferenceName()));
            }
        }

        public void onRideMusicVolumeChanged(float volume)
        {
            if( volume == getObject().rideMusicVolume )
                return;

            CommandController.Instance.addCommand(new AttractionChangeRideMusicVolumeCommand(getObject(), volume));
        }

        void onSynchronizedStationAddedUpdateUI(StationController stationController, StationController synchronizedStation)
        {
            List<SynchronizedStationEntry> stationControllerSynchronizationEntries;

            // Creates the per-station list on first use, so any station controller can receive
            // entries.
            if (!stationControllerSynchronizationEntriesAssoc.TryGetValue(stationController, out stationControllerSynchronizationEntries))
            {
                stationControllerSynchronizationEntries = new List<SynchronizedStationEntry>();
                stationControllerSynchronizationEntriesAssoc.Add(stationController, stationControllerSynchronizationEntries);
            }

            // Any partner-less entries from onAddSynchronizedStation are dropped once a
            // synchronization is added.
            foreach (var newEntry in newEntries)
            {
                if (newEntry != null && newEntry.gameObject != null)
                {
                    Destroy(newEntry.gameObject);
                }
            }
            newEntries.Clear();

            var synchronizedStationEntryUI = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.synchronizedStationEntryGO);
            synchronizedStationEntryUI.setAttractionAndStations(getObject(), stationController, synchronizedStation);
            // Parented with worldPositionStays false, so the entry takes its place inside the
            // content's layout.
            synchronizedStationEntryUI.transform.SetParent(synchronizedStationsContent, false);

            stationControllerSynchronizationEntries.Add(synchronizedStationEntryUI);
        }
        
        void onSynchronizedStationRemovedUpdateUI(StationController stationController, StationController synchronizedStation)
        {
            List<SynchronizedStationEntry> stationControllerSynchronizationEntries;

            if (stationControllerSynchronizationEntriesAssoc.TryGetValue(stationController, out stationControllerSynchronizationEntries))
            {
                // Walks backwards so RemoveAt doesn't shift entries not yet visited, and prunes
                // dead entries on the way. The first match found from the end is destroyed and the
                // loop stops, so each event removes only one entry for a pair.
                for (int i = stationControllerSynchronizationEntries.Count-1; i >= 0; i--)
                {
                    SynchronizedStationEntry entry = stationControllerSynchronizationEntries[i];
                    if (entry == null || entry.gameObject == null)
                    {
                        stationControllerSynchronizationEntries.RemoveAt(i);
                    }
                    else if (entry.otherStation == synchronizedStation)
                    {
                        if (entry != null && entry.gameObject != null)
                        {
                            Destroy(entry.gameObject);
                        }
                        stationControllerSynchronizationEntries.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        public void onAddSynchronizedStation()
        {
            var stationControllers = getObject().getStationControllers();

            // With no station controllers, no entry is created.
            if (stationControllers.Count <= 0)
                return;

            StationController stationController = stationControllers[0]; //just use the first station controller

            var synchronizedStationEntryUI = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.synchronizedStationEntryGO);
            // The entry starts with no partner station.
            synchronizedStationEntryUI.setAttractionAndStations(getObject(), stationController, null);

            synchronizedStationEntryUI.transform.SetParent(synchronizedStationsContent, false);

            // Kept only in newEntries, not in the per-station map, until a synchronization add
            // event destroys it.
            newEntries.Add(synchronizedStationEntryUI);
        }

        public void triggerMaintenance()
        {
            // Maintenance is requested through a command. The maintain button receives the job via
            // OnMaintainAttractionJobStarted, subscribed in onShow.
            CommandController.Instance.addCommand(new AttractionMaintainCommand(this.getObject()));
        }
    }
}
