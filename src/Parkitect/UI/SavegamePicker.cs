/*
 * Lists savegame files from a SavegameManager in a selectable, sortable list and shows details of
 * the selected file in an info panel. setSavegameManager must be called to fill the list; it also
 * subscribes to the manager's change events, so deleted and new files update the list as they
 * happen. updateEntryUI wires each entry's toggle into a shared group and to
 * onSelectedSavegameFile. That method stores the selection, raises OnSelectionChanged and fills
 * the info texts, preview image, setting icons and mod list. Files sort by newest date or by path,
 * set either through a dropdown stored in Settings or fixed by the caller, and an optional
 * ShowFileFilter limits which files loadSavegameList shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SavegamePicker : MonoBehaviour
    {
        /// <summary>
        /// Optional predicate that loadSavegameList checks; when it is null, every file from the
        /// manager is listed.
        /// </summary>
        public ShowFileFilter showFileFilter;

        [SerializeField] private RectTransform contentPanel;

        [SerializeField] private RectTransform infoPanel;

        [SerializeField] private ToggleGroup toggleGroup;

        [SerializeField] private TextMeshProUGUI selectedSavegameParkNameText;

        [SerializeField] private TextMeshProUGUI selectedSavegameInfoText;

        [SerializeField] private RawImage selectedSavegameIcon;

        [SerializeField] private TextMeshProUGUI selectedSavegameFileDateText;

        [SerializeField] private TextMeshProUGUI selectedSavegameFilePathText;

        [SerializeField] private RectTransform selectedSavegameUsedModsPanel;

        [SerializeField] private TextMeshProUGUI selectedSavegameModListText;

        [SerializeField] private TMP_Dropdown sortOrderDropdown;

        [SerializeField] private RectTransform settings;

        [SerializeField] private Image moneySetting;

        [SerializeField] private Image researchSetting;

        [SerializeField] private Image goalSetting;

        private UIListPanel __savegameListPanel;

        /// <summary>
        /// The panel is fetched from contentPanel on first use and cached, so later calls share
        /// that single lookup.
        /// </summary>
        private UIListPanel savegameListPanel
        {
            get
            {
                if (__savegameListPanel == null)
                {
                    __savegameListPanel = contentPanel.GetComponent<UIListPanel>();
                }

                return __savegameListPanel;
            }
        }

        private SavegameFile selectedSavegameFile;

        /// <summary>
        /// setFirstSavegameEntrySelected sets this flag, and onAfterUpdate clears it once the list
        /// has an entry to select.
        /// </summary>
        private bool selectFirstSavegameEntry;

        /// <summary>
        /// sortSavegames reads this on every comparison, so a change needs a list refresh before
        /// the order changes.
        /// </summary>
        private Settings.SavegameSortOrder sortOrder;

        private void Awake()
        {
            savegameListPanel.setEntryUIGO(UIAssetManager.Instance.savegameEntryGO);
            savegameListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSavegameFile);
            savegameListPanel.setSortMethod(sortSavegames);
            savegameListPanel.setUpdateViewAction(updateEntryUI);
            savegameListPanel.setOnAfterUpdateHandler(onAfterUpdate);
            // Option order matters: index 0 is date and index 1 is file name, which matches the
            // indices changeSortOrder expects.
            sortOrderDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Date")));
            sortOrderDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("File Name")));
            sortOrderDropdown.RefreshShownValue();

            sortOrder = Settings.Instance.savegameSortOrder;
            // The dropdown already shows index 0 (date), so only FILE_NAME needs the value moved.
            if (sortOrder == Settings.SavegameSortOrder.FILE_NAME)
            {
                sortOrderDropdown.value = 1;
            }
        }

        private void Start()
        {
            // The panel is hidden until something is selected. A selection made before Start, for
            // example through setSelectedSavegameEntry, keeps it visible.
            infoPanel.gameObject.SetActive(selectedSavegameFile != null);
        }

        private SavegameManager savegameManager;

        public void setSavegameManager(SavegameManager manager)
        {
            savegameManager = manager;
            savegameManager.OnSavegameChanged += onSavegameChanged;

            loadSavegameList();
        }

        void OnDestroy()
        {
            if (GameController.Instance != null && GameController.Instance.isQuittingGame) return;
            if (savegameManager != null)
            {
                savegameManager.OnSavegameChanged -= onSavegameChanged;
            }
        }

        private void onAfterUpdate()
        {
            // The request stays pending through updates that produce no entries. Once there is an
            // entry, turning its toggle on fires the listener set in updateEntryUI, which selects
            // that file.
            if (selectFirstSavegameEntry)
            {
                if (savegameListPanel.getEntryUIs().Count > 0)
                {
                    SavegameEntry entry = savegameListPanel.getEntryUI(0) as SavegameEntry;
                    if (entry != null) entry.toggle.isOn = true;
                    selectFirstSavegameEntry = false;
                }
            }
        }

        private void loadSavegameList()
        {
            // The manager's cache is refreshed first, so getFiles reflects the files as they are
            // now.
            savegameManager.updateCache();

            IList<SavegameFile> savegameFiles = savegameManager.getFiles();

            // Clearing before adding means a reload never duplicates entries.
            savegameListPanel.clear();

            foreach (SavegameFile sf in savegameFiles)
            {
                bool show = true;
                if (showFileFilter != null)
                {
                    // The file is shown only if the filter returns true.
                    show = showFileFilter(sf);
                }

                if (show)
                {
                    savegameListPanel.addEntry(sf);
                }
            }
        }

        private void onSavegameChanged(SavegameFile savegameFile, bool deleted)
        {
            // If a deleted file was the current selection, the selection is cleared, which hides
            // the info panel and raises OnSelectionChanged with null.
            if (deleted)
            {
                savegameListPanel.removeEntry(savegameFile);

                if (savegameFile == selectedSavegameFile)
                {
                    onSelectedSavegameFile(null);
                }
            }
            else
            {
                savegameListPanel.addEntry(savegameFile);
            }
        }

        private void updateEntryUI(IUIListPanelEntry entryUI)
        {
            SavegameEntry savegameEntryUI = entryUI as SavegameEntry;

            // Putting every entry in one ToggleGroup keeps at most one selected at a time.
            savegameEntryUI.toggle.group = toggleGroup;

            // A group that forbids switch-off refuses to turn its active toggle off. Allowing it
            // briefly lets entries that no longer match the selection be unchecked, then the
            // original setting is restored.
            bool previousSwitchOffAllowed = toggleGroup.allowSwitchOff;
            toggleGroup.allowSwitchOff = true;
            savegameEntryUI.toggle.isOn = savegameEntryUI.getObject() == selectedSavegameFile;
            toggleGroup.allowSwitchOff = previousSwitchOffAllowed;

            // Entry UIs can be updated more than once, so old listeners and double-click handlers
            // are removed before new ones are attached, and handlers never stack.
            savegameEntryUI.toggle.onValueChanged.RemoveAllListeners();
            savegameEntryUI.toggle.onValueChanged.AddListener(delegate(bool selected)
            {
                // Only a toggle turning on changes the selection; a toggle turning off is ignored,
                // because the group turns another entry on instead.
                if (selected) onSelectedSavegameFile(savegameEntryUI.getObject());
            });

            savegameEntryUI.clearOnDoubleClicked();
            savegameEntryUI.OnDoubleClicked += delegate()
            {
                if (OnDoubleClicked != null) OnDoubleClicked(savegameEntryUI.getObject());
            };
        }

        public delegate void OnDoubleClickedHandler(SavegameFile savegameFile);

        public event OnDoubleClickedHandler OnDoubleClicked;


        public delegate void OnSelectionChangedHandler(SavegameFile selectedSavegameFile);

        public event OnSelectionChangedHandler OnSelectionChanged;


        private void onSelectedSavegameFile(SavegameFile newSelectedSavegameFile)
        {
            // Selecting the current file again does nothing, so OnSelectionChanged fires only on a
            // real change.
            if (selectedSavegameFile == newSelectedSavegameFile) return;

            selectedSavegameFile = newSelectedSavegameFile;

            if (OnSelectionChanged != null) OnSelectionChanged(selectedSavegameFile);

            infoPanel.gameObject.SetActive(selectedSavegameFile != null);
            if (selectedSavegameFile != null)
            {
                selectedSavegameParkNameText.text = selectedSavegameFile.savegameHeader.name;
                selectedSavegameFilePathText.text = selectedSavegameFile.path;
                // The header date is treated as DateTime ticks.
                selectedSavegameFileDateText.text = new DateTime(selectedSavegameFile.savegameHeader.date).ToString();

                Texture2D previewImage = selectedSavegameFile.getPreviewImage();
                // Files without a preview fall back to the shared no-image texture.
                if (previewImage != null)
                {
                    selectedSavegameIcon.texture = previewImage;
                }
                else
                {
                    selectedSavegameIcon.texture = UIAssetManager.Instance.noImageTexture;
                }

                // The settings panel and its icons are optional references, and scenarios hide the
                // panel. Each icon shows white when its park setting is on and black when it is
                // off.
                if (settings != null)
                {
                    if (selectedSavegameFile.type == SavegameFile.SavegameType.SCENARIO)
                    {
                        settings.gameObject.SetActive(false);
                    }

                    if (moneySetting != null && researchSetting != null && goalSetting != null)
                    {
                        moneySetting.color = selectedSavegameFile.savegameHeader.parkSettings.moneyEnabled
                            ? Color.white
                            : Color.black;
                        researchSetting.color = selectedSavegameFile.savegameHeader.parkSettings.researchEnabled
                            ? Color.white
                            : Color.black;
                        goalSetting.color = selectedSavegameFile.savegameHeader.parkSettings.goalsEnabled
                            ? Color.white
                            : Color.black;
                    }
                }

                // Mod panel text is the description, then a blank line if needed, then "Used
                // mods:" and one mod name per line. With no description and no mods the builder
                // stays empty and the panel is hidden.
                StringBuilder stringBuilder = new StringBuilder();
                string parkDescription = selectedSavegameFile.getDescription();
                if (!string.IsNullOrEmpty(parkDescription))
                {
                    stringBuilder.AppendLine(parkDescription);
                }

                if (selectedSavegameFile.savegameHeader.containsMods())
                {
                    // The blank line separates the mod list from the description only when a
                    // description was written.
                    if (stringBuilder.Length > 0) stringBuilder.AppendLine();
                    stringBuilder.AppendLine(I18N.GetString("Used mods:"));
                    foreach (FileHeader.ActiveModEntry entry in selectedSavegameFile.savegameHeader.getContainedMods())
                    {
                        stringBuilder.AppendLine(entry.name);
                    }
                }

                selectedSavegameModListText.text = stringBuilder.ToString();
                selectedSavegameUsedModsPanel.gameObject.SetActive(stringBuilder.Length > 0);

                // Four lines: park date, money, guest count with singular or plural wording, and
                // the rating multiplied by 100, so 0.8734 is passed to formatNumber as 87.34 with
                // 2 as its second argument.
                selectedSavegameInfoText.text =
                    TextUtility.formatDate(selectedSavegameFile.savegameHeader.parkDate) + "\n" +
                    TextUtility.formatMoney(selectedSavegameFile.savegameHeader.money) + "\n" +
                    I18N.GetPluralString("{0} guest", "{0} guests", selectedSavegameFile.savegameHeader.guestCount,
                        TextUtility.formatNumber(selectedSavegameFile.savegameHeader.guestCount)) + "\n" +
                    I18N.GetString("Park rating: {0}%",
                        TextUtility.formatNumber(selectedSavegameFile.savegameHeader.parkRating * 100f, 2));
            }
        }

        public void setSelectedSavegameEntry(string filePath)
        {
            // A null path is ignored. Both paths go through GetFullPath and are compared
            // case-insensitively, so a relative path and its absolute form in different letter
            // case still match, and the first match is selected.
            if (filePath == null) return;

            // This searches the manager's full file list, not only the entries the filter left
            // visible.
            foreach (SavegameFile sf in savegameManager.getFiles())
            {
                if (string.Equals(System.IO.Path.GetFullPath(sf.path), System.IO.Path.GetFullPath(filePath),
                    StringComparison.OrdinalIgnoreCase))
                {
                    onSelectedSavegameFile(sf);
                    return;
                }
            }
        }

        public void setSelectedSavegameEntry(SavegameFile savegame)
        {
            // Only a file object found in the manager's list is selected; a null or unknown file
            // leaves the selection unchanged.
            if (savegame == null) return;

            if (savegameManager.getFiles().Contains(savegame))
            {
                onSelectedSavegameFile(savegame);
            }
        }

        public void setFirstSavegameEntrySelected()
        {
            // Takes effect on the next list update, through onAfterUpdate.
            this.selectFirstSavegameEntry = true;
        }

        public SavegameFile getSelectedSavegameFile()
        {
            return selectedSavegameFile;
        }

        public void changeSortOrder(int index)
        {
            // Indices follow the dropdown options added in Awake. Any other index keeps the
            // current order but still saves it and refreshes.
            if (index == 0)
            {
                sortOrder = Settings.SavegameSortOrder.DATE;
            }
            else if (index == 1)
            {
                sortOrder = Settings.SavegameSortOrder.FILE_NAME;
            }

            Settings.Instance.savegameSortOrder = sortOrder;
            savegameListPanel.refresh();
        }

        public void setFixedSortOrder(Settings.SavegameSortOrder sortOrder)
        {
            // The order is changed and the dropdown hidden without writing to Settings, so the
            // user's saved choice stays as it was.
            this.sortOrder = sortOrder;
            sortOrderDropdown.gameObject.SetActive(false);
        }


        /// <summary>
        /// Comparison used by the list panel, where objects that are not savegames sort last. In
        /// DATE mode built-in files go after all others, then newer dates come first because y is
        /// compared with x; for example, dates 5 and 9 put 9 first. FILE_NAME sorts by path in
        /// ascending order.
        /// </summary>
        public int sortSavegames(object x, object y)
        {
            SavegameFile sfx = x as SavegameFile;
            if (sfx == null) return 1;

            SavegameFile sfy = y as SavegameFile;
            if (sfy == null) return -1;

            if (sortOrder == Settings.SavegameSortOrder.DATE)
            {
                // When the sources differ but neither is built-in, the date comparison below
                // decides.
                if (sfx.contentSource != sfy.contentSource)
                {
                    if (sfx.contentSource == AbstractGameContent.ContentSource.BUILT_IN) return 1;

                    if (sfy.contentSource == AbstractGameContent.ContentSource.BUILT_IN) return -1;
                }

                return sfy.savegameHeader.date.CompareTo(sfx.savegameHeader.date);
            }
            else
            {
                return sfx.path.CompareTo(sfy.path);
            }
        }

        /// <summary>
        /// Returns true for each file that should appear in the list.
        /// </summary>
        public delegate bool ShowFileFilter(SavegameFile selectedSavegameFile);
    }
}
