/*
 * Binds map width, length, build height, land height and the flat land choice to the generator.
 * load fills the fields from the generator, and save reads them back as whole numbers and reports
 * whether any changed. Turning flat land on hides the window's option buttons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
    public class SizeGeneratorStep : TerrainGeneratorStep
    {
        [SerializeField]
        private UIUnitInputField widthInputField;
        [SerializeField]
        private UIUnitInputField lengthInputField;
        [SerializeField]
        private UIUnitInputField heightInputField;
        [SerializeField]
        private UIUnitInputField landHeightInputField;
        [SerializeField]
        private Toggle flatLandToggle;

        public void generateFlatLandChanged(bool value) {
            window.setOptionsEnabled(!value);
        }
        
        protected override void load() {
            // With the transition off, the toggle snaps to its state instead of fading while the
            // window opens.
            flatLandToggle.toggleTransition = Toggle.ToggleTransition.None;
            flatLandToggle.isOn = generator.flatLand;
            flatLandToggle.toggleTransition = Toggle.ToggleTransition.Fade;

            lengthInputField.setValue(generator.zSize);
            widthInputField.setValue(generator.xSize);
            heightInputField.setValue(generator.buildHeight);
            landHeightInputField.setValue(generator.landHeight);
            flatLandToggle.isOn = generator.flatLand;
        }
        
        public override bool save() {
            // Casting truncates toward zero, e.g. 127.8 becomes 127.
            int xSize = (int)widthInputField.getValue();
            int zSize = (int)lengthInputField.getValue();
            int landHeight = (int)landHeightInputField.getValue();
            int buildHeight = (int)heightInputField.getValue();
            bool flatLand = flatLandToggle.isOn;
            
            bool change =
                xSize != generator.xSize ||
                zSize != generator.zSize ||
                landHeight != generator.landHeight ||
                buildHeight != generator.buildHeight ||
                flatLand != generator.flatLand;
            
            generator.xSize = xSize;
            generator.zSize = zSize;
            generator.landHeight = landHeight;
            generator.buildHeight = buildHeight;
            generator.flatLand = flatLand;
            
            return change;
        }

        public override void setInteractive(bool value) {
            // Each unit field is expected to sit on a GameObject with a TMP_InputField, which is
            // what gets locked.
            widthInputField.GetComponent<TMPro.TMP_InputField>().interactable = value;
            lengthInputField.GetComponent<TMPro.TMP_InputField>().interactable = value;
            heightInputField.GetComponent<TMPro.TMP_InputField>().interactable = value;
            landHeightInputField.GetComponent<TMPro.TMP_InputField>().interactable = value;
            flatLandToggle.interactable = value;
        }
    }
}
