/*
 * Shows one selectable resolution row: setResolution displays width x height and turns its toggle
 * on when the size matches the current screen, and toggle changes are reported through OnSelected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ResolutionEntry: MonoBehaviour
	{
		public delegate void OnSelectedHandler(ResolutionEntry resolutionEntry);

		public event OnSelectedHandler OnSelected;
        
		public Resolution resolution { get; private set; }
		public TextMeshProUGUI resolutionText;
		public Toggle toggle;
        
		public void setResolution(Resolution resolution)
		{
			this.resolution = resolution;
			resolutionText.text = (resolution.width).ToString() + "x" + (resolution.height ).ToString();

			if (resolution.width == Screen.width && resolution.height == Screen.height)
			{
				toggle.isOn = true;
			}

		}
        
		public void onSelectionChanged(bool enabled)
		{
			// Only a switch to on raises OnSelected, so the entry the toggle group turns off stays
			// silent.
			if (enabled && OnSelected != null)
			{
				OnSelected(this);
			}
		}
	}
}
