/*
 * Dropdown for choosing a zone, with a fixed first option meaning no zone. Option i for i ≥ 1 maps
 * to loadedZones[i - 1]. The list is rebuilt from the park's zones on Awake and on every zone
 * change, keeping the current selection where that zone still exists. Selection changes, whether
 * from the dropdown or from code, raise onSelectedZoneChanged once.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Parkitect.UI
{
    public class ZoneSelectionDropdown : MonoBehaviour
    {
        [SerializeField] private OnSelectedZoneChanged onSelectedZoneChanged;


        private TMP_Dropdown dropdown;

        private List<Zone> loadedZones = new List<Zone>();
        private Zone       selectedZone;

        void Awake()
        {
            dropdown = GetComponent<TMP_Dropdown>();

            loadZonesData();

            GameController.Instance.park.OnZonesChanged += loadZonesData;
        }

        void OnDestroy()
        {
            if (GameController.Instance != null)
            {
                GameController.Instance.park.OnZonesChanged -= loadZonesData;
            }
        }

        public void onValueChanged(int index)
        {
            // Index 0, the no-zone option, and any out-of-range index clear the selection; index 2
            // selects loadedZones[1].
            if (index <= 0 || index > loadedZones.Count)
            {
                setSelectedZone(null);
                return;
            }

            setSelectedZone(loadedZones[index - 1]);
        }

        void loadZonesData()
        {
            // Both lists are rebuilt together so each option position stays one ahead of its zone
            // position.
            loadedZones.Clear();
            dropdown.options.Clear();

            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
            optionData.text = I18N.GetString("No zone, work where needed");
            dropdown.options.Add(optionData);

            foreach (Zone zone in GameController.Instance.park.getZones())
            {
                TMP_Dropdown.OptionData od = new TMP_Dropdown.OptionData();
                od.text = zone.Name;
                dropdown.options.Add(od);

                loadedZones.Add(zone);
            }

            dropdown.RefreshShownValue();
            updateDropdownValue();
        }

        void updateDropdownValue()
        {
            if (selectedZone == null)
            {
                dropdown.SetValueWithoutNotify(0);
            }
            else
            {
                int index = loadedZones.IndexOf(selectedZone);
                // A selected zone that is no longer in the park shows the no-zone option, while
                // selectedZone itself is kept.
                if (index < 0)
                {
                    index = 0;
                }
                else
                {
                    index++;
                }

                // SetValueWithoutNotify keeps these programmatic updates from firing the
                // dropdown's own change event.
                dropdown.SetValueWithoutNotify(index);
            }
        }

        public void setSelectedZone(Zone zone)
        {
            // Reselecting the same zone, including null twice, returns without raising the event.
            if (zone == selectedZone)
            {
                return;
            }

            selectedZone = zone;

            updateDropdownValue();

            onSelectedZoneChanged.Invoke(zone);
        }

        public Zone getSelectedZone()
        {
            return selectedZone;
        }
    }

    [System.Serializable]
    public class OnSelectedZoneChanged : UnityEvent<Zone>
    {
    }
}
