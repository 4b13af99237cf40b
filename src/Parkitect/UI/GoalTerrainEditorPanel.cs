/*
 * Lets the user paint a goal's terrain area. While editing is on, a terrain selection tool and a
 * visualization of the area exist, and left or right drags add or remove rectangles. setEditing
 * creates both objects when editing turns on and destroys them when it turns off. It also runs
 * when the panel is disabled or when the tool reports being disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
    public class GoalTerrainEditorPanel : UIEntry<IEditable> {
        public Toggle toggle;

        public TerrainSelectionTool terrainSelectionToolGO;
        public TerrainCollectionVisualization terrainCollectionVisualizationGO;
        
        private bool __editing;

        private TerrainSelectionTool terrainSelectionTool;
        private TerrainCollectionVisualization terrainCollectionVisualization;

        private IEditableTerrain terrain;

        protected void OnDisable() {
            // Turning editing off here keeps the tool and the visualization from outliving a
            // hidden panel.
            setEditing(false);
        }

        public override void setObject(IEditable listObject) {
            base.setObject(listObject);

            terrain = listObject as IEditableTerrain;
        }

        public void setEditing(bool editing) {
            // Repeated calls with the current state return at once; because __editing is set
            // before the toggle is changed, a re-entrant call with the same value also stops here.
            if(__editing == editing)
                return;
            __editing = editing;

            if (toggle.isOn != editing)
                toggle.isOn = editing;
            
            if (editing) {
                terrainSelectionTool = Instantiate(terrainSelectionToolGO);
                terrainSelectionTool.interactable = true;
                terrainSelectionTool.OnSelected += onTerrainSelected;
                terrainSelectionTool.OnDisabled += onSelectorDisabled;
                
                terrainCollectionVisualization = Instantiate(terrainCollectionVisualizationGO);
                terrainCollectionVisualization.setCollection(terrain.terrain, terrain.color);
            } else {
                terrainSelectionTool.OnSelected -= onTerrainSelected;
                Destroy(terrainSelectionTool.gameObject);
                terrainSelectionTool = null;
                Destroy(terrainCollectionVisualization.gameObject);
                terrainCollectionVisualization = null;
            }
        }

        private void onSelectorDisabled() {
            setEditing(false);
        }

        private void onTerrainSelected(int mouseButton, int fromX, int toX, int fromZ, int toZ) {
            if (mouseButton == 0) {
                // The left button adds the rectangle, checked by the park's ownership patch rule;
                // the right button removes it; other buttons do nothing.
                terrain.terrain.add(fromX, toX, fromZ, toZ,
                    new TerrainCollection.TerrainAddValidator(GameController.Instance.park.canChangeOwnershipPatch));
            }
            else if (mouseButton == 1) {
                terrain.terrain.remove(fromX, toX, fromZ, toZ);
            }
        }
    }
}
