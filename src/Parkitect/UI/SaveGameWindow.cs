/*
 * Saves the current park under a file name the player types or picks. Awake chooses the scenario
 * or savegame manager depending on whether the scenario editor is active. It takes the extension
 * from the loaded file when that manager accepts it, otherwise the manager's default, and hides
 * autosave files from the picker. Start preselects the loaded file unless it is an autosave;
 * otherwise the park name is filled in. onSave refuses autosave paths and asks for confirmation
 * before replacing an existing file other than the one that was loaded, then saves and closes.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SaveGameWindow : UIWindow
    {
        [SerializeField] private SavegamePicker savegamePicker;
        [SerializeField] private TMP_InputField filenameInput;
        [SerializeField] private TextMeshProUGUI fileExtensionText;
        [SerializeField] private Button saveButton;
        
        private string usedFileExtension;
        
        protected override void Awake()
        {
            base.Awake();
            this.savegamePicker.OnSelectionChanged += this.onSelectedSavegameFile;
            savegamePicker.showFileFilter = isNotAutoSaveFile;

            // The scenario editor saves through the Scenarios manager and everything else through
            // Savegames.
            SavegameManager manager = GameController.Instance.isInScenarioEditor ? SavegameManager.Scenarios : SavegameManager.Savegames;
            
            //store extension for saving
            usedFileExtension = System.IO.Path.GetExtension(GameController.Instance.loadedSavegamePath);
            if (!manager.acceptedExtensions.Contains(usedFileExtension))
            {
                //fallback to default extension
                usedFileExtension = manager.fileExtension;
            }
            
            savegamePicker.setSavegameManager(manager);
            
            fileExtensionText.text = usedFileExtension;
        }

        private bool isNotAutoSaveFile(SavegameFile savegameFile)
        {
            return !SaveController.isAutoSaveFile(savegameFile.path);
        }

        protected override void Start()
        {
            base.Start();
            if (GameController.Instance.loadedSavegamePath != null && !SaveController.isAutoSaveFile(GameController.Instance.loadedSavegamePath))
            {
                this.savegamePicker.setSelectedSavegameEntry(GameController.Instance.loadedSavegamePath);
            }
            else
            {
                this.filenameInput.text = GameController.Instance.park.parkName;
            }

            // A double-click copies the entry's name into the input and saves straight away, which
            // still goes through onSave's autosave and overwrite checks.
            this.savegamePicker.OnDoubleClicked += savegameEntry =>
            {
                this.onSelectedSavegameFile(savegameEntry);
                this.onSave();
            };
        }

        private void onSelectedSavegameFile(SavegameFile savegameFile)
        {
            if ( savegameFile == null)
                return;

            this.filenameInput.text = System.IO.Path.GetFileNameWithoutExtension(savegameFile.path);
        }

        public void onSave()
        {
            string filePath = this.getFilePath();
            if (filePath.Length <= 0)
                return;

            // Autosave names are rejected, and a modal error window tells the player to choose
            // another name.
            if (SaveController.isAutoSaveFile(filePath))
            {
                var win = ErrorWindow.launch(I18N.GetString("You can't manually overwrite this file. Please pick a different file name."));
                win.windowFrame.windowSettings.modal = true;
                return;
            }

            // Full paths are compared, so relative and absolute forms of the loaded file count as
            // the same file and can be overwritten without asking.
            if (string.IsNullOrEmpty(GameController.Instance.loadedSavegamePath) ||
                !System.IO.Path.GetFullPath(filePath).Equals(System.IO.Path.GetFullPath(GameController.Instance.loadedSavegamePath)))
            {
                //we are writing into a different file than we loaded -> check if the file exists and ask for confirmation in this case
                if (File.Exists(filePath))
                {
                    // doSave is passed as the callback, so saving only happens if the player
                    // confirms.
                    ConfirmationWindow.launch(I18N.GetString("The file \"{0}\" already exists.\nAre you sure that you want to replace it?", filePath), this.doSave);
                    return;
                }
            }

            this.doSave();
        }

        public void onFileNameChanged()
        {
            //check if inputfield is empty
            this.saveButton.interactable = !string.IsNullOrEmpty(this.filenameInput.text);
        }

        private void doSave()
        {
            GameController.Instance.saveGame(this.getFilePath());
            this.onClose();
        }

        private string getFilePath()
        {
            string folder;
            // Only an exact ".scenario" extension goes to the scenarios folder; any other
            // extension goes to the savegames folder.
            if (usedFileExtension == ".scenario")
                folder = GameController.scenariosPath;
            else
                folder = GameController.savegamesPath;

            // The parts are joined directly, so the folder paths must already end with a
            // separator; for example, scenariosPath + "Coast" + ".scenario".
            return folder + this.filenameInput.text + usedFileExtension;
        }

        public void onClose()
        {
            this.windowFrame.close();
        }
    }
}
