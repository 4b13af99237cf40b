/*
 * Runs the settings overlay from creation to destruction. Awake registers close with the escape
 * stack, takes input and camera locks when a game is running, hides window canvases and starts
 * fully transparent. Start fades it in. close saves settings, undoes each step of Awake, then
 * fades out and destroys the object. Each lock pushed in Awake is popped once in close, so a
 * window closed twice or never would leave the lock counts unbalanced.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SettingsWindow : UIBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI buildVersionText;
        public Image background;

        private CanvasGroup canvasGroup;

        protected override void Awake()
        {
            base.Awake();

            // Escape calls close, and close removes this same delegate again, so the stack entry
            // lives exactly as long as the window.
            EscapeHierarchy.Instance.push(this.close);

            // When no GameController exists, the locks and canvas hiding are skipped, and close
            // skips the matching release under the same check.
            if (GameController.Instance != null)
            {
                GameController.Instance.pushGameInputLock();
                GameController.Instance.pushCameraControlLock();
                GameController.Instance.setUICanvasVisibility(UICanvas.UICanvasTag.Windows, false);
            }

            this.canvasGroup = this.GetComponent<CanvasGroup>();
            // Starting at alpha 0 lets animateFadeIn grow the overlay from invisible.
            this.canvasGroup.alpha = 0f;
            transform.SetParent(UIScaledOverlayController.Instance.rectTransform, false);
            this.buildVersionText.text = "Version 1.9d | Build " +
                                         ScriptableSingleton<BuildArtefacts>.Instance.buildNumber;
        }

        protected override void Start()
        {
            base.Start();

            this.StartCoroutine(this.animateFadeIn());
        }

        public void close()
        {
            Settings.Instance.save();

            if (UIWindowsController.Instance != null)
            {
                // Settings may have changed the UI scale, so each open window is checked again for
                // overlaps.
                foreach (var window in UIWindowsController.Instance.getWindows())
                    UIWindowsController.Instance.resolveWindowCollisions(window);
            }

            EscapeHierarchy.Instance.remove(this.close);

            if (GameController.Instance != null)
            {
                GameController.Instance.popGameInputLock();
                GameController.Instance.popCameraControlLock();
                GameController.Instance.setUICanvasVisibility(UICanvas.UICanvasTag.Windows,true);
            }

            this.StartCoroutine(this.animateFadeOut());

            // Clears the motion-vector flag from the main camera's depth texture mode and keeps
            // all other flags.
            Camera.main.depthTextureMode &= ~DepthTextureMode.MotionVectors;
        }

        private IEnumerator animateFadeIn()
        {
            var t = 0f;
            while (t < 1f)
            {
                // t grows by 5 per unscaled second, about 0.2 s in all, and ignores time scale so
                // the fade runs while the game is paused. Lerp toward 1 by t ends at exactly 1
                // when t reaches 1.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);

                this.canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, 1f, t);
                yield return null;
            }
        }

        private IEnumerator animateFadeOut()
        {
            var t = 0f;
            while (t < 1f)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);

                this.canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, 0f, t);
                yield return null;
            }

            // The object is destroyed only after the fade reaches full transparency.
            Destroy(this.gameObject);
        }

        public void openModDocs()
        {
            Utility.openURL("https://modding-docs.example/asset-editor/wiki");
        }
    }
}
