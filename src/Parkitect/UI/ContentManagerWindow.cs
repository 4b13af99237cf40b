/*
 * Lists the user's non-built-in blueprints, savegames or scenarios, or the installed mods, in one
 * UIListPanel, one category at a time. Each load method clears the list, sets the matching
 * filter-words extractor for searching, and adds entries; blueprints are loaded when the window
 * opens. A dropdown adds at most one extra filter on content source. Buttons open the Steam
 * Workshop page or the mod.io browser, and the workshop button is shown only when Steam is
 * initialized.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ContentManagerWindow : UIWindow
    {
        [SerializeField] private UIListPanel contentList;
        [SerializeField] private TMP_Dropdown filterDropdown;
        [SerializeField] private Button browseWorkshopButton;
        [SerializeField] private Button browseModIOButton;
        [SerializeField] private TMP_Text browseModIOButtonText;

        private UIListPanel.FilterMethod activeFilterMethod;

        protected override void Awake()
        {
            base.Awake();            
            
            contentList.setEntryUIGO(UIAssetManager.Instance.contentManagerItemEntryGO);
            // Sorting and the entry prefab are set once; the load methods only swap the entries
            // and the filter-words extractor.
            contentList.setSortMethod(UIListPanelDelegates.SortAbstractGameContent);

            // Option order matters: changeFilter maps index 0 to no filter, index 1 to own content
            // and index 2 to subscribed content.
            filterDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("All content")));
            filterDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Own content")));
            filterDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Subscribed content")));
            filterDropdown.RefreshShownValue();
            
            loadBlueprints();
            
            browseWorkshopButton.gameObject.SetActive(SteamManager.Initialized);
            // Without Steam the workshop button is hidden, and the mod.io button is relabelled as
            // the general way to find new content.
            if (!SteamManager.Initialized)
            {
                browseModIOButtonText.text = I18N.GetString("Find new content");
            }
        }


        protected void removeAllItemEntries()
        {
            contentList.clear();
        }


        public void loadBlueprints()
        {
            removeAllItemEntries();
            contentList.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsBlueprintFile);

            foreach (BlueprintFile blueprintFile in BlueprintManager.Instance.getAllBlueprints())
            {
                // Built-in blueprints are skipped, as built-in savegames and scenarios are in the
                // loaders below, while every mod entry is listed.
                if (blueprintFile.contentSource == AbstractGameContent.ContentSource.BUILT_IN)
                    continue;
                
                contentList.addEntry(blueprintFile);
            }
        }
        

        public void loadSavegames()
        {
            removeAllItemEntries();
            contentList.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSavegameFile);

            SavegameManager.Savegames.updateCache();
            
            foreach (SavegameFile savegame in SavegameManager.Savegames.getFiles())
            {
                if (savegame.contentSource == AbstractGameContent.ContentSource.BUILT_IN)
                    continue;
                
                contentList.addEntry(savegame);
            }
        }


        public void loadScenarios()
        {
            removeAllItemEntries();
            // Scenarios are read as savegame files, so they share the savegame filter-words
            // extractor.
            contentList.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSavegameFile);

            SavegameManager.Scenarios.updateCache();
            
            foreach (SavegameFile scenario in SavegameManager.Scenarios.getFiles())
            {
                if (scenario.contentSource == AbstractGameContent.ContentSource.BUILT_IN)
                    continue;
                
                contentList.addEntry(scenario);
            }
        }


        public void loadMods()
        {
            removeAllItemEntries();
            contentList.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsMod);

            foreach (ModManager.ModEntry mod in ModManager.Instance.getModEntries())
            {
                contentList.addEntry(mod);
            }
        }


        public void changeFilter(int index)
        {
            // The previous filter is removed first, so filters never stack, and for index 0 none
            // is added back, which shows all entries; for example, choosing 2 after 1 swaps
            // filterOwn for filterCustom.
            contentList.removeFilterMethod(activeFilterMethod);
            activeFilterMethod = null;

            switch (index)
            {
                // own
                case 1:
                    activeFilterMethod = filterOwn;
                    break;

                // custom
                case 2:
                    activeFilterMethod = filterCustom;
                    break;
            }

            if (activeFilterMethod != null)
            {
                contentList.addFilterMethod(activeFilterMethod);
            }
        }


        void filterOwn(List<object> entries)
        {
            // Walks backwards so RemoveAt only shifts entries already checked; with entries A, B,
            // C and B removed at i = 1, the next index 0 still points at A.
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                AbstractGameContent gameContent = entries[i] as AbstractGameContent;

                if (gameContent.contentSource != AbstractGameContent.ContentSource.USER_CREATED)
                {
                    entries.RemoveAt(i);
                }
            }
        }

        void filterCustom(List<object> entries)
        {
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                AbstractGameContent gameContent = entries[i] as AbstractGameContent;

                // Keeps only EXTERNAL content, the set the "Subscribed content" option selects.
                if (gameContent.contentSource != AbstractGameContent.ContentSource.EXTERNAL)
                {
                    entries.RemoveAt(i);
                }
            }
        }

        public void onBrowseWorkshopClicked()
        {
            Utility.openURL("https://steamcommunity.com/app/YOUR_STEAM_APP_ID/workshop/");
        }

        public void onBrowseModIOClicked()
        {
            // The browser screen is instantiated from its prefab and runs on its own from there.
            ModIOBrowserScreen modIOBrowserScreen = Instantiate(UIAssetManager.Instance.modIOBrowserScreenGO);
        }
    }
}
