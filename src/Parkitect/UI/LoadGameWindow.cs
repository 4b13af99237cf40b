/*
 * Lets the player pick a savegame and load it with the button or by double-clicking. Either path
 * runs loadSavegame, which raises OnLoad with the chosen file and closes the window.
 */
namespace Parkitect.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class LoadGameWindow : UIWindow
    {
        [SerializeField] public SavegamePicker savegamePicker;

        [SerializeField] private Button loadGameButton;

        protected override void Start()
        {
            base.Start();
            // The button starts disabled and is enabled only when the picker reports a non-null
            // selection.
            loadGameButton.interactable = false;
            savegamePicker.OnSelectionChanged += this.onSelectionChanged;
            savegamePicker.OnDoubleClicked += this.loadSavegame;
            savegamePicker.setFirstSavegameEntrySelected();
        }

        private void onSelectionChanged(SavegameFile savegameFile)
        {
            this.loadGameButton.interactable = savegameFile != null;
        }

        public void onLoadClicked()
        {
            this.loadSavegame(this.savegamePicker.getSelectedSavegameFile());
        }

        private void loadSavegame(SavegameFile savegameFile)
        {
            if (savegameFile == null)
                return;
            // Disabled before the event is raised, so a second click cannot start a second load.
            this.loadGameButton.interactable = false;
            if (this.OnLoad != null)
                this.OnLoad(savegameFile);
            this.onClose();
        }

        public void onClose()
        {
            this.windowFrame.close();
        }

        public event LoadGameWindow.OnLoadHandler OnLoad;

        public delegate void OnLoadHandler(SavegameFile selectedSavegameFile);
    }
}
