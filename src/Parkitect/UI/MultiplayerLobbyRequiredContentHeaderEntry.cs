using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	/// <summary>
	/// Heading above a group of required-content entries in the room creation tab.
	/// </summary>
	public class MultiplayerLobbyRequiredContentHeaderEntry : MonoBehaviour
	{
		public TextMeshProUGUI headerText;

		public void setLabelText(string text)
		{
			headerText.text = text;
		}
	}
}
