/*
 * Toggles the options menu: it launches one if none exists, otherwise it hides the open one, which
 * then fades out and is destroyed.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class OptionsMenuButton : MonoBehaviour
    {
        public void onOpenOptionsMenu()
        {
            if (OptionsMenu.instance == null)
            {
                OptionsMenu.launch();
            }
            else
            {
                OptionsMenu.instance.hide();
            }
        }
    }
}
