/*
 * Bar of per-theme filter toggles for buildable objects. A toggle that is on means its theme is
 * hidden: that state is stored in Settings.filteredThemes and read by isFilteredOut and
 * filterMethod. Toggles are created in Awake for owned themes, and each change raises
 * OnFiltersChanged. A right click isolates one theme or shows all. Toggles are marked as
 * researched from deco object availability, and this is recomputed on every research unlock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Parkitect.UI
{
    public class ThemeFiltersBar : UIBehaviour
    {
        [SerializeField] private ThemeFilterToggle themeFilterToggleGO;

        /// <summary>
        /// Lookup by theme tag for filtering; the list keeps creation order for the right-click
        /// loops.
        /// </summary>
        private Dictionary<string, ThemeFilterToggle> themeFilterTogglesAssoc = new Dictionary<string, ThemeFilterToggle>();
        private List<ThemeFilterToggle> themeFilterToggles = new List<ThemeFilterToggle>();

        public event OnFiltersChangedHandler OnFiltersChanged;

        protected override void Awake()
        {
            base.Awake();

            var themes = ScriptableSingleton<AssetManager>.Instance.getThemes();
            foreach (var theme in themes)
            {
                // Themes from DLC that is not owned and enabled in the current park get no toggle,
                // so they can never be filtered out.
                if (!DLC.isOwnedAndEnabledInCurrentPark(theme.dlcID))
                    continue;

                var themeFilterToggle = Object.Instantiate(themeFilterToggleGO, this.transform);
                themeFilterToggle.toggle.isOn = Settings.Instance.filteredThemes.Contains(theme.themeTag);
                // Copied into a local so that each listener closure captures its own tag.
                var themeTag = theme.themeTag;

                themeFilterToggle.toggle.onValueChanged.AddListener(delegate(bool enabled)
                {
                    // Turning a filter on adds the tag only if it is missing, so the list holds no
                    // duplicates. The cancel sound marks hiding a theme.
                    if (enabled && !Settings.Instance.filteredThemes.Contains(themeTag))
                    {
                        ScriptableSingleton<SoundAssetManager>.Instance.cancelSound.play2D();
                        Settings.Instance.filteredThemes.Add(themeTag);
                    }
                    else if (!enabled)
                    {
                        ScriptableSingleton<SoundAssetManager>.Instance.confirmSound.play2D();
                        Settings.Instance.filteredThemes.Remove(themeTag);
                    }

                    // Raised on every value change, so a right click that flips several toggles
                    // raises it several times.
                    onFiltersChanged();
                });

                var trigger = new EventTrigger.Entry();
                trigger.callback.AddListener((arg) =>
                {
                    // Right click isolates a theme. If any other interactable theme is still
                    // shown, all others are hidden; if all are already hidden, all are shown
                    // again. The clicked theme always ends up shown. Example: with A, B and C
                    // shown, right-clicking A hides B and C, and a second right click on A shows
                    // them again.
                    if ((arg as PointerEventData).button == PointerEventData.InputButton.Right &&
                        themeFilterToggle.toggle.interactable)
                    {
                        bool allTogglesOn = true;
                        foreach (var filterToggle in themeFilterToggles)
                        {
                            if (filterToggle == themeFilterToggle)
                                continue;
                            var toggle = filterToggle.toggle;
                            if (!toggle.isOn && toggle.interactable)
                            {
                                allTogglesOn = false;
                                break;
                            }
                        }

                        foreach (var filterToggle in themeFilterToggles)
                        {
                            if (filterToggle == themeFilterToggle)
                                continue;
                            // Non-interactable toggles are left alone and are also ignored in the
                            // check above.
                            if (filterToggle.toggle.interactable)
                                filterToggle.toggle.isOn = !allTogglesOn;
                        }

                        themeFilterToggle.toggle.isOn = false;
                    }
                });
                trigger.eventID = EventTriggerType.PointerClick;
                themeFilterToggle.GetComponent<EventTrigger>().triggers.Add(trigger);
                themeFilterToggle.setTheme(theme);
                // Dictionary.Add throws if two owned themes share a tag.
                themeFilterTogglesAssoc.Add(theme.themeTag, themeFilterToggle);
                themeFilterToggles.Add(themeFilterToggle);
            }

            // Runs after every toggle exists, so each one gets its researched state.
            updateAvailableToggles();
            EventManager.Instance.OnResearchUnlock += onResearchChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            EventManager.Instance.OnResearchUnlock -= onResearchChanged;
        }

        private void onResearchChanged(string referenceName)
        {
            updateAvailableToggles();
        }

        private void updateAvailableToggles()
        {
            // A theme counts as unlocked once any of its deco objects is available.
            var unlockedThemes = new HashSet<string>();

            var decoObjects = ScriptableSingleton<AssetManager>.Instance.getDecoObjects();
            foreach (var decoObject in decoObjects)
            {
                // Skips the availability call for themes already known to be unlocked.
                if (unlockedThemes.Contains(decoObject.themeTag))
                    continue;
                if (decoObject.isAvailable())
                    unlockedThemes.Add(decoObject.themeTag);
            }

            var themes = ScriptableSingleton<AssetManager>.Instance.getThemes();
            foreach (var theme in themes)
            {
                // Themes without a toggle, which are those from unowned DLC, are skipped.
                if (themeFilterTogglesAssoc.TryGetValue(theme.themeTag, out var filterToggle))
                {
                    filterToggle.setResearched(unlockedThemes.Contains(theme.themeTag));
                }
            }
        }

        private void onFiltersChanged()
        {
            OnFiltersChanged?.Invoke();
        }

        public void filterMethod(List<object> entries)
        {
            // Iterates backwards so that RemoveAt does not shift entries that have not been
            // checked yet.
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                // Entries that are not BuildableObjects become null, and isFilteredOut then
                // dereferences null, so callers must pass only buildable objects.
                if (isFilteredOut(entries[i] as BuildableObject))
                    entries.RemoveAt(i);
            }
        }

        public bool isFilteredOut(BuildableObject buildableObject)
        {
            string themeTag = buildableObject.themeTag;
            // Objects without a theme tag are filtered under the "Generic" toggle.
            if (string.IsNullOrEmpty(themeTag))
                themeTag = "Generic";
            // Tags with no toggle are never filtered out.
            if (themeFilterTogglesAssoc.TryGetValue(themeTag, out var toggle))
            {
                if (toggle.toggle.isOn)
                    return true;
            }

            return false;
        }

        public delegate void OnFiltersChangedHandler();
    }
}
