using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	/// <summary>
	/// A mod the host can require of every player joining the room.
	/// </summary>
	public class MultiplayerLobbyRequiredModEntry : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI labelText;
		[SerializeField] private Toggle toggle;

		private AbstractMod mod;

		public void setLabelText(string text)
		{
			labelText.text = text;
		}

		public void setMod(AbstractMod mod)
		{
			this.mod = mod;
		}

		public AbstractMod getMod()
		{
			return mod;
		}

		public void setSelected()
		{
			toggle.isOn = true;
		}

		public bool isSelected()
		{
			return toggle.isOn;
		}
	}
}
