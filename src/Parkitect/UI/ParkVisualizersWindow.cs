/*
 * Drives the visualization window. Toggles mirror the park's underground mode and its hiding of
 * scenery, paths and attractions, and send user requests back to the park; a slider sets the
 * see-through alpha, and grid visibility goes through GameController. Four overlay toggles and a
 * people dropdown each create a new StatVisualizer on a fresh GameObject. One park overlay and one
 * people overlay are tracked, and enabling either kind kills the other and resets its control.
 * Awake fills the dropdown and subscribes to park events; OnDestroy unsubscribes and kills the
 * tracked visualizers unless the game is quitting.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkVisualizersWindow : UIWindow
    {
        [SerializeField]
        private Toggle undergroundToggle;

        [SerializeField]
        private Toggle terrainGridToggle;
        
        [SerializeField]
        private Toggle hideSceneryToggle;

        [SerializeField]
        private Toggle hidePathsToggle;

        [SerializeField]
        private Toggle hideAttractionsToggle;

        [SerializeField]
        private Slider seeThoughObjectsAlphaSlider;

        [SerializeField]
        private Toggle showDecorationVisualizationToggle;

        [SerializeField]
        private Toggle showRainProtectionVisualizationToggle;

        [SerializeField]
        private Toggle showTrashVisualizationToggle;

        [SerializeField]
        private Toggle showVandalismVisualizationToggle;

        [SerializeField]
        private TMP_Dropdown peopleVisualizationDropdown;

        /// <summary>
        /// Visualizer created by one of the four overlay toggles; replaced and killed through
        /// setActiveParkVisualizer.
        /// </summary>
        private StatVisualizer activeParkVisualizer;
        /// <summary>
        /// Visualizer chosen from the dropdown; kept in its own field so each kind can be cleared
        /// without touching the other.
        /// </summary>
        private StatVisualizer activePeopleVisualizer;

        protected override void Awake()
        {
            base.Awake();
            
            // Underground shows the requested state, as onUndergroundModeEnabledChanged does; grid
            // and alpha come from Settings rather than from the park.
            undergroundToggle.isOn = GameController.Instance.park.undergroundModeRequestEnabled;
            terrainGridToggle.isOn = Settings.Instance.showGrid;
            hideSceneryToggle.isOn = GameController.Instance.park.hideSceneryEnabled;
            hidePathsToggle.isOn = GameController.Instance.park.hidePathsEnabled;
            hideAttractionsToggle.isOn = GameController.Instance.park.hideAttractionsEnabled;
            seeThoughObjectsAlphaSlider.value = Settings.Instance.seeThroughObjectsAlpha;
            
            // Each tooltip shows the mapping's defaultKeyCode inside the localized "Hotkey: {0}"
            // string.
            undergroundToggle.gameObject.AddComponent<UITooltip>().text = I18N.GetString("Hotkey: {0}", InputManager.Instance.getKeyMapping("HotkeyToggleUnderground").defaultKeyCode);
            hideSceneryToggle.gameObject.AddComponent<UITooltip>().text = I18N.GetString("Hotkey: {0}", InputManager.Instance.getKeyMapping("HotkeyToggleScenery").defaultKeyCode);
            hidePathsToggle.gameObject.AddComponent<UITooltip>().text = I18N.GetString("Hotkey: {0}", InputManager.Instance.getKeyMapping("HotkeyTogglePaths").defaultKeyCode);
            hideAttractionsToggle.gameObject.AddComponent<UITooltip>().text = I18N.GetString("Hotkey: {0}", InputManager.Instance.getKeyMapping("HotkeyToggleAttractions").defaultKeyCode);
            
            // The option order defines the indices handled in changePeopleVisualization: 0 is
            // None, 1 is Happiness, and so on up to 7 for Immersion. Reordering these lines
            // requires the same change in the switch.
            peopleVisualizationDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("None")));
            peopleVisualizationDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Happiness")));
            peopleVisualizationDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Tiredness")));
            peopleVisualizationDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Hunger")));
            peopleVisualizationDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Thirst")));
            peopleVisualizationDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Toilet")));
            peopleVisualizationDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Nausea")));
            peopleVisualizationDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Immersion")));
            // Refreshes the caption after options are added in code.
            peopleVisualizationDropdown.RefreshShownValue();

            GameController.Instance.park.OnUndergroundModeEnabledChanged += this.onUndergroundModeEnabledChanged;
            GameController.Instance.park.OnSceneryVisibilityChanged += this.onHideSceneryChanged;
            GameController.Instance.park.OnPathsVisibilityChanged += this.onHidePathsChanged;
            GameController.Instance.park.OnAttractionsVisibilityChanged += this.onHideAttractionsChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // While the game is quitting the method returns here, so unsubscribing and killing
            // visualizers happen only on a normal close.
            if (GameController.Instance.isQuittingGame)
                return;
            
            GameController.Instance.park.OnUndergroundModeEnabledChanged -= this.onUndergroundModeEnabledChanged;
            GameController.Instance.park.OnSceneryVisibilityChanged -= this.onHideSceneryChanged;
            GameController.Instance.park.OnPathsVisibilityChanged -= this.onHidePathsChanged;
            GameController.Instance.park.OnAttractionsVisibilityChanged -= this.onHideAttractionsChanged;
            
            this.disableActiveParkVisualizer();
            this.disableActivePeopleVisualizer();
        }

        private void onUndergroundModeEnabledChanged(bool undergroundModeEnabled, bool wasRequestedByUser)
        {
            // When the park changed on its own, the toggle's listeners are swapped for an empty
            // ToggleEvent while isOn is set. The toggle then shows the change without running its
            // listeners and sending the request back to the park, and the original event object is
            // restored afterwards. For user changes the listeners stay attached.
            var event2 = undergroundToggle.onValueChanged;
            if (!wasRequestedByUser)
                undergroundToggle.onValueChanged = new Toggle.ToggleEvent();
            // Reads the park's requested flag rather than the undergroundModeEnabled argument, so
            // the toggle shows what was asked for.
            undergroundToggle.isOn = GameController.Instance.park.undergroundModeRequestEnabled;
            if (!wasRequestedByUser)
                undergroundToggle.onValueChanged = event2;
        }
        
        private void onHideSceneryChanged(bool hideScenery, bool wasRequestedByUser)
        {
            // Same listener swap as the underground handler, except that the toggle takes the
            // value passed in.
            var event2 = hideSceneryToggle.onValueChanged;
            if (!wasRequestedByUser)
                hideSceneryToggle.onValueChanged = new Toggle.ToggleEvent();
            hideSceneryToggle.isOn = hideScenery;
            if (!wasRequestedByUser)
                hideSceneryToggle.onValueChanged = event2;
        }

        private void onHidePathsChanged(bool hidePaths, bool wasRequestedByUser)
        {
            var event2 = hidePathsToggle.onValueChanged;
            if (!wasRequestedByUser)
                hidePathsToggle.onValueChanged = new Toggle.ToggleEvent();
            hidePathsToggle.isOn = hidePaths;
            if (!wasRequestedByUser)
                hidePathsToggle.onValueChanged = event2;
        }

        private void onHideAttractionsChanged(bool hideAttractions, bool wasRequestedByUser)
        {
            var event2 = hideAttractionsToggle.onValueChanged;
            if (!wasRequestedByUser)
                hideAttractionsToggle.onValueChanged = new Toggle.ToggleEvent();
            hideAttractionsToggle.isOn = hideAttractions;
            if (!wasRequestedByUser)
                hideAttractionsToggle.onValueChanged = event2;
        }
        
        /// <summary>
        /// Turning on a park overlay first clears the people overlay and sets the dropdown back to
        /// None. The new visualizer gets only the plain data-view material.
        /// </summary>
        public void toggleShowDecoration(bool enabled)
        {
            if (enabled)
            {
                disableActivePeopleVisualizer();
                resetPeopleVisualizerDropdown();

                GameObject visualizerGO = new GameObject("DecorationVisualizer");
                DecorationStatVisualizer visualizer = visualizerGO.AddComponent<DecorationStatVisualizer>();
                visualizer.material = AssetManager.Instance.dataViewMaterial;

                // setActiveParkVisualizer kills any overlay started by another toggle, so at most
                // one park overlay is tracked at a time.
                setActiveParkVisualizer(visualizer);
            } else {
                disableActiveParkVisualizer();
            }
        }
        
        public void toggleShowRainProtection(bool enabled)
        {
            if (enabled)
            {
                disableActivePeopleVisualizer();
                resetPeopleVisualizerDropdown();

                GameObject visualizerGO = new GameObject("RainProtectionVisualizer");
                RainProtectionVisualizer visualizer = visualizerGO.AddComponent<RainProtectionVisualizer>();
                visualizer.material = AssetManager.Instance.dataViewMaterial;

                setActiveParkVisualizer(visualizer);
            } else {
                disableActiveParkVisualizer();
            }
        }
        
        public void toggleShowTrash(bool enabled)
        {
            if (enabled)
            {
                disableActivePeopleVisualizer();
                resetPeopleVisualizerDropdown();

                GameObject visualizerGO = new GameObject("TrashVisualizer");
                TrashStatVisualizer visualizer =  visualizerGO.AddComponent<TrashStatVisualizer>();
                visualizer.material = AssetManager.Instance.dataViewMaterial;

                setActiveParkVisualizer(visualizer);
            } else {
                disableActiveParkVisualizer();
            }
        }

        public void toggleShowVandalism(bool enabled)
        {
            if (enabled)
            {
                disableActivePeopleVisualizer();
                resetPeopleVisualizerDropdown();

                GameObject visualizerGO = new GameObject("VandalismVisualizer");
                VandalismStatVisualizer visualizer = visualizerGO.AddComponent<VandalismStatVisualizer>();
                visualizer.material = AssetManager.Instance.dataViewMaterial;

                setActiveParkVisualizer(visualizer);
            } else {
                disableActiveParkVisualizer();
            }
        }

        /// <summary>
        /// Index 0 only removes the people overlay and leaves park overlays alone. Any other index
        /// clears the park overlay and turns all four toggles off before building the new
        /// visualizer.
        /// </summary>
        public void changePeopleVisualization(int index)
        {
            if (index == 0)
            {
                disableActivePeopleVisualizer();
                return;
            }
            
            disableActiveParkVisualizer();
            resetParkVisualizerToggle();

            GameObject visualizerGO = new GameObject("PeopleStatVisualizer");
            StatVisualizer visualizer = null;

            // Indices 1 to 7 match the options added in Awake. Any other index leaves visualizer
            // null, so the current people overlay is not replaced.
            switch (index)
            {
                case 1:
                    visualizer = visualizerGO.AddComponent<PersonStatVisualizerHappiness>();
                    break;
                case 2:
                    visualizer = visualizerGO.AddComponent<PersonStatVisualizerTiredness>();
                    break;
                case 3:
                    visualizer = visualizerGO.AddComponent<PersonStatVisualizerHunger>();
                    break;
                case 4:
                    visualizer = visualizerGO.AddComponent<PersonStatVisualizerThirst>();
                    break;
                case 5:
                    visualizer = visualizerGO.AddComponent<PersonStatVisualizerToilet>();
                    break;
                case 6:
                    visualizer = visualizerGO.AddComponent<PersonStatVisualizerNausea>();
                    break;
                case 7:
                    visualizer = visualizerGO.AddComponent<PersonStatVisualizerImmersion>();
                    break;
            }

            if (visualizer != null)
            {
                // People visualizers also receive the instanced data-view material, which the park
                // overlays don't get.
                visualizer.material = AssetManager.Instance.dataViewMaterial;
                visualizer.materialInstanced = AssetManager.Instance.dataViewMaterialInstanced;

                setActivePeopleVisualizer(visualizer);
            }
        }

        public void toggleShowGrid(bool enabled)
        {
            GameController.Instance.enableTerrainGrid(enabled);
        }

        /// <summary>
        /// The toggle handlers send user requests to the park rather than setting state on it
        /// directly.
        /// </summary>
        public void toggleShowUnderground(bool enabled)
        {
            if (enabled)
                GameController.Instance.park.userRequestEnableUndergroundMode();
            else 
                GameController.Instance.park.userRequestDisableUndergroundMode();
        }

        public void toggleHideScenery(bool enabled)
        {
            GameController.Instance.park.userRequestSetHideScenery(enabled);
        }

        public void toggleHidePaths(bool enabled)
        {
            GameController.Instance.park.userRequestSetHidePaths(enabled);
        }

        public void toggleHideAttractions(bool enabled)
        {
            GameController.Instance.park.userRequestSetHideAttractions(enabled);
        }

        public void onChangeSeeThroughObjectsAlpha(float value)
        {
            GameController.Instance.park.setSeeThroughObjectAlpha(value);
        }

        /// <summary>
        /// Kills the previous visualizer before storing the new one, so a switch never leaves an
        /// untracked visualizer running.
        /// </summary>
        private void setActiveParkVisualizer(StatVisualizer visualizer)
        {
            disableActiveParkVisualizer();
            activeParkVisualizer = visualizer;
        }
        
        private void setActivePeopleVisualizer(StatVisualizer visualizer)
        {
            disableActivePeopleVisualizer();
            activePeopleVisualizer = visualizer;
        }

        /// <summary>
        /// Calls Kill and clears the field. When nothing is active the call does nothing, which
        /// lets the enable paths call it unconditionally.
        /// </summary>
        private void disableActiveParkVisualizer()
        {
            if (activeParkVisualizer != null)
            {
                activeParkVisualizer.Kill();
                activeParkVisualizer = null;
            }
        }
        
        private void disableActivePeopleVisualizer()
        {
            if (activePeopleVisualizer != null)
            {
                activePeopleVisualizer.Kill();
                activePeopleVisualizer = null;
            }
        }

        /// <summary>
        /// Turns all four overlay toggles off when a people overlay is chosen.
        /// </summary>
        private void resetParkVisualizerToggle()
        {
            showDecorationVisualizationToggle.isOn = false;
            showRainProtectionVisualizationToggle.isOn = false;
            showTrashVisualizationToggle.isOn = false;
            showVandalismVisualizationToggle.isOn = false;
        }

        /// <summary>
        /// Puts the dropdown back on None and refreshes its caption.
        /// </summary>
        private void resetPeopleVisualizerDropdown()
        {
            peopleVisualizationDropdown.value = 0;
            peopleVisualizationDropdown.RefreshShownValue();
        }
    }
}
