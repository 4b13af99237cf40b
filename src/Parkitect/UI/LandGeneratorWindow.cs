/*
 * Runs the land generator as a window of steps that share one TerrainGenerator. Start hands the
 * generator to every step, which loads its controls from it. generate and finish have each step
 * save its controls back, then run the generator as a coroutine that shows progress and locks the
 * controls. finish regenerates only when nothing has been generated yet or a step reports a
 * change; otherwise it goes straight to a confirmation bubble whose confirm closes the window.
 * Game input stays locked from Start until OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
    public class LandGeneratorWindow : UIWindow {
        [SerializeField]
        private Slider progressSlider;
        [SerializeField]
        private Button previousButton;
        [SerializeField]
        private Button nextButton;
        [SerializeField]
        private Button[] optionButtons;

        private ConfirmationBubble confirmationBubble;

        private readonly TerrainGenerator terrainGenerator = new TerrainGenerator();
        
        private bool generated = false;

        private TerrainGeneratorStep[] steps;

        protected override void Start() {
            base.Start();

            // Passing true includes inactive children, so steps on hidden pages also get the
            // generator and load.
            steps = GetComponentsInChildren<TerrainGeneratorStep>(true);
            foreach (TerrainGeneratorStep step in steps)
            {
                step.setGenerator(this, terrainGenerator);
            }

            progressSlider.value = 0.0f;
            GameController.Instance.pushGameInputLock();
            
            // reset camera zoom, because it might zoom into a different object underneath the terrain
            GameController.Instance.cameraController.setZoomPercentage(1.0f);
        }

        public void setOptionsEnabled(bool enable) {
            foreach (Button button in optionButtons)
                button.gameObject.SetActive(enable);
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            
            GameController.Instance.popGameInputLock();
        }

        public void finish() {
            bool changes = false;
            foreach (TerrainGeneratorStep step in steps)
            {
                // Uses |= rather than || so every step saves, even after one has already reported
                // a change.
                changes |= step.save();
            }

            if (!generated || changes) {
                hideBubble();
                // Passing true shows the confirmation bubble once generation ends.
                StartCoroutine(generateCoroutine(true));
            }
            else {
                showBubble();
            }
        }

        public void generate() {
            foreach (TerrainGeneratorStep step in steps)
            {
                step.save();
            }
            
            hideBubble();
            // Regenerates every time and without the bubble, even when nothing changed.
            StartCoroutine(generateCoroutine(false));
        }

        private IEnumerator generateCoroutine(bool bubble) {
            previousButton.interactable = false;
            nextButton.interactable = false;
			foreach (TerrainGeneratorStep step in steps)
                step.setInteractive(false);
            progressSlider.value = 0.0f;

            IEnumerator<float> generator = terrainGenerator.generateCoroutine(null, afterResize);
            // Advances the generator one step per frame and shows Current as progress; the slider
            // is set to 1 once the enumerator ends.
            while(generator.MoveNext()) {
                progressSlider.value = generator.Current;
                yield return null;
            }
            
            progressSlider.value = 1.0f;

            generated = true;
            previousButton.interactable = true;
            nextButton.interactable = true;
            foreach (TerrainGeneratorStep step in steps)
                step.setInteractive(true);

            if(bubble)
                showBubble();
        }

        private void afterResize() {
            GameController.Instance.cameraController.setUseHighMaxZoom(true);
            GameController.Instance.cameraController.setZoomPercentage(1.0f, false);
            // Centers the camera on the terrain at land height, e.g. a 100 by 200 map pans to (50,
            // landHeight, 100).
            GameController.Instance.cameraController.panTo(new Vector3(terrainGenerator.xSize / 2.0f, terrainGenerator.landHeight, terrainGenerator.zSize / 2.0f), false);
        }

        private void hideBubble() {
            // Closing and clearing the field keep an old bubble from staying open during
            // regeneration.
            if (confirmationBubble != null) {
                confirmationBubble.close();
                confirmationBubble = null;
            }
        }

        private void showBubble() {
            if (confirmationBubble == null) {
                confirmationBubble = ConfirmationBubble.launch(nextButton.transform as RectTransform, delegate() {
                    ScenarioEditorController.Instance.EnableMenus();
                    this.windowFrame.close();
                    
                    // back to default values
                    GameController.Instance.cameraController.setUseHighMaxZoom(false);
                    GameController.Instance.cameraController.setZoomPercentage(1.0f, false);
                });
                // Clears the field whenever the bubble closes, so showBubble can launch a new one.
                confirmationBubble.OnClosed += delegate(bool lostFocus) { confirmationBubble = null; };
            }
        }
    }
}
