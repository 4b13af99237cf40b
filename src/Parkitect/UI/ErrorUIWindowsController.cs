/*
 * Scene singleton that is created from a prefab the first time Instance is read while none exists.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ErrorUIWindowsController : MonoBehaviour
    {
        private static ErrorUIWindowsController __instance;
        
        public static ErrorUIWindowsController Instance
        {
            get
            {
                if (__instance == null)
                {
                    // Unity runs Awake during Instantiate for an active prefab, so __instance is
                    // set by the time this returns.
                    Instantiate(ScriptableSingleton<UIAssetManager>.Instance.errorUiWindowsControllerGO);
                }

                return __instance;
            }
        }

        private void Awake()
        {
            __instance = this;
        }

        private void OnDestroy()
        {
            // Clearing the field lets the next access create a new instance.
            __instance = null;
        }
    }
}
