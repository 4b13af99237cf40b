using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	/// <summary>
	/// A DLC the host can require of every player joining the room, by its internal name.
	/// </summary>
	public class MultiplayerLobbyRequiredDLCEntry : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI labelText;
		[SerializeField] private Toggle toggle;

		private string identifier;

		public void setLabelText(string text)
		{
			labelText.text = text;
		}

		public void setIdentifier(string identifier)
		{
			this.identifier = identifier;
		}

		public string getIdentifier()
		{
			return identifier;
		}

		public void setSelected()
		{
			toggle.isOn = true;
		}

		public bool isSelected()
		{
			return toggle.isOn;
		}

		public void setInteractable(bool interactable)
		{
			toggle.interactable = interactable;
		}
	}
}
