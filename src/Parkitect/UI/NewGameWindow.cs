/*
 * Starts a new game from a chosen savegame file, with three toggles for money, research and goals.
 * Each toggle flips a bool field, and updateButtonStates shows it as a white (on) or black (off)
 * image with a matching tooltip. On start, the file's park settings are copied into a new
 * ParkSettings, sandbox mode is forced on, and the three flags are applied on top. OnStart is then
 * raised and the window closes. setCanPlayInSandboxMode shows or hides the three toggle buttons.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class NewGameWindow : UIWindow
    {
        [SerializeField] public SavegamePicker savegamePicker;
        [SerializeField] private Button newGameButton;

        protected override void Start()
        {
            base.Start();

            savegamePicker.OnDoubleClicked += this.startScenario;
            // Keeps a selection the picker already has and only falls back to the first entry when
            // there is none.
            if (savegamePicker.getSelectedSavegameFile() == null)
                savegamePicker.setFirstSavegameEntrySelected();
            
            // Syncs the icons and tooltips with the field defaults: money on, research off, goals
            // on.
            updateButtonStates();
        }

        private void updateButtonStates()
        {
            // White marks an enabled option and black a disabled one.
            this.moneyEnabledImage.color = moneyEnabled ? Color.white : Color.black;
            this.researchEnabledImage.color = researchEnabled ? Color.white : Color.black;
            this.goalsEnabledImage.color = goalsEnabled ? Color.white : Color.black;
            
            this.moneyEnabledTooltip.text = moneyEnabled ? I18N.GetString("Money enabled") : I18N.GetString("Money disabled");
            this.researchEnabledTooltip.text = researchEnabled ? I18N.GetString("Research enabled") : I18N.GetString("Research disabled");
            this.goalsEnabledTooltip.text = goalsEnabled ? I18N.GetString("Goals enabled") : I18N.GetString("Goals disabled");
        }

        public void onMoneyEnabledClicked()
        {
            moneyEnabled = !moneyEnabled;
            updateButtonStates();
        }
        
        public void onResearchEnabledClicked()
        {
            researchEnabled = !researchEnabled;
            updateButtonStates();
        }
        
        public void onGoalsEnabledClicked()
        {
            goalsEnabled = !goalsEnabled;
            updateButtonStates();
        }

        public void onStartClicked()
        {
            this.startScenario(this.savegamePicker.getSelectedSavegameFile());
        }

        public void setCanPlayInSandboxMode(bool value)
        {
            this.moneyEnabledButton.gameObject.SetActive(value);
            this.researchEnabledButton.gameObject.SetActive(value);
            this.goalsEnabledButton.gameObject.SetActive(value);
        }

        private void startScenario(SavegameFile savegameFile)
        {
            // A double-click or button press with nothing selected does nothing.
            if ( savegameFile == null)
                return;
            
            if (this.OnStart != null)
            {
                // The button is only disabled when a subscriber will actually start the game.
                this.newGameButton.interactable = false;
                var settings = new ParkSettings();
                // Copies the header's settings into a new object, so the overrides below only
                // change the copy.
                settings.copyFrom(savegameFile.savegameHeader.parkSettings);
                // isSandboxMode is set to true on every start from this window, whatever the
                // header says.
                settings.isSandboxMode = true;
                settings.moneyEnabled = moneyEnabled;
                settings.researchEnabled = researchEnabled;
                settings.goalsEnabled = goalsEnabled;
                
                this.OnStart.Invoke(savegameFile, settings);
            }
            
            // Closes the window even when OnStart has no subscribers.
            this.onClose();
        }

        public void onClose()
        {
            this.windowFrame.close();
        }

        public event OnStartHandler OnStart;

        public delegate void OnStartHandler(SavegameFile savegameFile, ParkSettings settings);

        public Button moneyEnabledButton;
        public Button researchEnabledButton;
        public Button goalsEnabledButton;

        private bool moneyEnabled = true;
        private bool researchEnabled = false;
        private bool goalsEnabled = true;

        public Image moneyEnabledImage;
        public Image researchEnabledImage;
        public Image goalsEnabledImage;

        public UITooltip moneyEnabledTooltip;
        public UITooltip researchEnabledTooltip;
        public UITooltip goalsEnabledTooltip;

        private ParkSettings settings;
    }
}
