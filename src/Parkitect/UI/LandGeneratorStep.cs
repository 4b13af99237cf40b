/*
 * Binds four land-shape sliders to the generator's hill, valley, water and terrain scale settings.
 * load copies the values into the sliders one to one, and save copies them back and reports
 * whether any differs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
    public class LandGeneratorStep : TerrainGeneratorStep {
        [SerializeField]
        private Slider hillsSlider;
        [SerializeField]
        private Slider valleysSlider;
        [SerializeField]
        private Slider waterSlider;
        [SerializeField]
        private Slider diversitySlider;
        
        protected override void load() {
            hillsSlider.value = generator.upMultiplier;
            valleysSlider.value = generator.downMultiplier;
            waterSlider.value = generator.filledHoles;
            diversitySlider.value = generator.terrainScale;
        }

        public override bool save() {
            float upMultiplier = hillsSlider.value;
            float downMultiplier = valleysSlider.value;
            float filledHoles = waterSlider.value;
            // The pool count is derived from the water slider and truncated, e.g. 0.37 gives 18.5,
            // which is stored as 18.
            int pools = (int)(waterSlider.value * 50);
            float terrainScale = diversitySlider.value;

            bool change = 
                !upMultiplier.Equals(generator.upMultiplier) ||
                !downMultiplier.Equals(generator.downMultiplier) ||
                !filledHoles.Equals(generator.filledHoles) ||
                pools != generator.pools ||
                !terrainScale.Equals(generator.terrainScale);
            
            generator.upMultiplier = upMultiplier;
            generator.downMultiplier = downMultiplier;
            generator.filledHoles = filledHoles;
            generator.pools = pools;
            // A fixed value that is not shown in the UI and not part of the change check.
            generator.maxPoolSize = 60;
            generator.terrainScale = terrainScale;
            
            return change;
        }

        public override void setInteractive(bool value) {
            hillsSlider.interactable = value;
            valleysSlider.interactable = value;
            waterSlider.interactable = value;
            diversitySlider.interactable = value;
        }
    }
}
