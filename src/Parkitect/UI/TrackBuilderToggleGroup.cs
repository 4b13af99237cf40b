/*
 * ToggleGroup that remembers which toggles were on, can switch them all off and disable itself,
 * and later turns the remembered ones back on. A second push before restoreState is ignored, so
 * the first saved state survives. restoreState re-enables saved toggles only if none are on, then
 * empties the list.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class TrackBuilderToggleGroup : ToggleGroup
    {
        private List<Toggle> activeToggles = new List<Toggle>();

        public void pushState()
        {
            if (activeToggles.Count > 0)
            {
                // do not allow double parentism
                return;
            }

            foreach (Toggle toggle in ActiveToggles())
            {
                activeToggles.Add(toggle);
            }
        }

        public void pushStateAndTurnOff()
        {
            pushState();

            SetAllTogglesOff(true);

            enabled = false;
        }

        public void restoreState()
        {
            if (!AnyTogglesOn())
            {
                foreach (Toggle toggle in activeToggles)
                {
                    toggle.isOn = true;
                }
            }

            activeToggles.Clear();
            enabled = true;
        }
    }
}
