/*
 * Binds the tree settings of the land generator to three sliders and a list of tree-type toggles.
 * load turns the generator's values into slider positions and builds the tree list from the
 * serialized presets. save turns the sliders back into generator values and reports whether any of
 * them moved. Tree preset choices do not go through save: each toggle writes the enabled list
 * straight to generator.treeGOPresets. Each preset is keyed by its first remaining tree, the same
 * object its list row holds, so updateEntry can find a row's preset.
 */
using System.Collections.Generic;
using LlockhamIndustries.ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class DecoGeneratorStep : TerrainGeneratorStep
    {
        [SerializeField] 
        public UIItemEntry treeTypeEntryGO;

        [SerializeField]
        private Slider treesSlider;
        [SerializeField]
        private Slider forestDensitySlider;
        [SerializeField]
        private Slider forestSizeSlider;
        [SerializeField]
        private UIListPanel treeTypeList;

        [SerializeField]
        private TreesPreset[] treeGOPresets = new TreesPreset[0];
        private List<TreesPreset> enabledTreePresets = new List<TreesPreset>();
        private Dictionary<TreeEntity, TreesPreset> treeEntityPresetAssoc = new Dictionary<TreeEntity, TreesPreset>();
        
        protected override void load() {
            // Inverse of save's randomTrees = slider * 0.05, e.g. a randomTrees of 0.025 gives a
            // slider of 0.5.
            treesSlider.value = generator.randomTrees / 0.05f;
            // The range is reversed: a treesScale of 0.1 gives 0 and 0.005 gives 1, so a higher
            // slider means a smaller scale value.
            forestSizeSlider.value = Mathf.InverseLerp(0.1f, 0.005f, generator.treesScale);
            forestDensitySlider.value = generator.treeOdds;

            treeTypeList.setEntryUIGO(treeTypeEntryGO);
            treeTypeList.setUpdateViewAction(updateEntry);

            foreach (TreesPreset preset in treeGOPresets) {
                // remove null entries
                for (int i = preset.treeGOs.Length - 1; i >= 0; i--) {
                    // An entry is dropped when it is null or its DLC is not installed; the loop
                    // runs from the end so removing index i does not shift the entries still to be
                    // checked.
                    if (preset.treeGOs[i] == null ||
                        !ScriptableSingleton<AssetManager>.Instance.isDLCInstalled(preset.treeGOs[i].dlcID)) {
                        preset.treeGOs.RemoveAt(i);
                    }
                }

                // A preset left with no trees is skipped entirely: it gets no key and no list row,
                // and it is never enabled.
                if (preset.treeGOs.Length == 0)
                    continue;

                // Dictionary.Add throws on a duplicate key, so no two presets may share the same
                // first tree.
                treeEntityPresetAssoc.Add(preset.treeGOs[0], preset);
                if(preset.enabledByDefault)
                    enabledTreePresets.Add(preset);
                
                // A preset whose first tree is not available is still keyed and may still be
                // enabled by default, but it gets no row in the list.
                addTreeItem(preset.treeGOs[0]);
            }

            generator.treeGOPresets = enabledTreePresets.ToArray();
        }

        public override bool save() {
            float newRandomTrees = treesSlider.value * 0.05f;
            float newTreesScale = Mathf.Lerp(0.1f, 0.005f, forestSizeSlider.value);
            // Derived from the trees slider and not read back in load: slider 0 gives 1.0 and
            // slider 1 gives 0.55.
            float newTreesThreshold = 1.0f - treesSlider.value * 0.45f;
            float newTreeOdds = forestDensitySlider.value;

            bool change =
                !newRandomTrees.Equals(generator.randomTrees)||
                !newTreesScale.Equals(generator.treesScale) ||
                !newTreesThreshold.Equals(generator.treesThreshold) ||
                !newTreeOdds.Equals(generator.treeOdds);

            generator.randomTrees = newRandomTrees;
            generator.treesScale = newTreesScale;
            generator.treesThreshold = newTreesThreshold;
            generator.treeOdds = newTreeOdds;
            // Not exposed in the UI; every save sets it to 2.
            generator.treeSpread = 2.0f;
            
            return change;
        }
        
        private void updateEntry(IUIListPanelEntry entryUI) {
            TreeTypeEntry treeTypeEntry = entryUI as TreeTypeEntry;
            // Cleared first so that setting isOn below fires no old handler, and so updating the
            // same entry again does not stack listeners.
            treeTypeEntry.toggle.onValueChanged.RemoveAllListeners();
            // Throws if the row's object is not a key; load avoids this by keying each preset on
            // the same tree it adds as a row.
            TreesPreset preset = treeEntityPresetAssoc[treeTypeEntry.getObject() as TreeEntity];

            treeTypeEntry.toggle.isOn = enabledTreePresets.Contains(preset);
            treeTypeEntry.toggle.onValueChanged.AddListener((bool enabled) => {
                if (enabled)
                    enabledTreePresets.Add(preset);
                else
                    enabledTreePresets.Remove(preset);

                generator.treeGOPresets = enabledTreePresets.ToArray();
            });
        }

        protected void addTreeItem(BuildableObject item) {
            if (!item.isAvailable())
                return;

            treeTypeList.addEntry(item);
        }

        public override void setInteractive(bool value) {
            treesSlider.interactable = value;
            forestSizeSlider.interactable = value;
            forestDensitySlider.interactable = value;
        }
    }
}
