/*
 * A click opens a window spawned from the windowContentGO prefab and centres its frame on the
 * screen.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class DevlogButton : MonoBehaviour
    {
        public UIWindow windowContentGO;
        
        public void onClick()
        {
            var window = UIWindowsController.Instance.spawnWindowFromPrefab<UIWindow>(windowContentGO, null);
            window.windowFrame.centerToScreen();
        }
    }
}
