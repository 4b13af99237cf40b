/*
 * Opens a window spawned from the assigned prefab each time the button is clicked.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class VisualizersButton : MonoBehaviour
    {
        public UIWindow windowGO;
        
        public void onClick()
        {
            UIWindowsController.Instance.spawnWindowFromPrefab(windowGO);
        }
    }
}
