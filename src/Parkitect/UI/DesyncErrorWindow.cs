/*
 * Error window for a desync. It extends the stack-trace error window with a comment field and a
 * report button. launch spawns it from its prefab, stores the upload callback, fills in the texts
 * and moves its frame under the error window controller. Pressing the button disables it and hands
 * the typed comment to that callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class DesyncErrorWindow: StacktraceErrorWindow
    {
        private Action<string> onUploadReportAction;
        
        [SerializeField] private Button reportButton;
        [SerializeField] private TMP_InputField commentField;

        public void onUploadReportFile()
        {
            // The button is disabled before the callback runs, so repeated clicks cannot start
            // more than one upload; nothing in this class enables it again.
            reportButton.interactable = false;
            onUploadReportAction?.Invoke(commentField.text);
        }

        public static DesyncErrorWindow launch(string text, string stacktraceText, Action<string> onUploadReportAction, string additionalInfo = null)
        {
            var window = UIWindowsController.Instance
                .spawnWindowFromPrefab<DesyncErrorWindow>(
                    ScriptableSingleton<UIAssetManager>.Instance.desyncErrorWindowGO);

            window.onUploadReportAction = onUploadReportAction;
            window.initialize(text, stacktraceText, additionalInfo);
            // worldPositionStays true keeps the frame where it is on screen while moving it under
            // the error windows controller.
            window.windowFrame.transform.SetParent(ErrorUIWindowsController.Instance.transform, true);

            return window;
        }
    }
}
