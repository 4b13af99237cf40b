/*
 * Shows a network player's formatted name and round-trip time with an "ms" suffix. setPlayer
 * stores the NetworkState and must run before updatePing, which reads getRTT again and can be
 * called repeatedly to refresh the ping text.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class MultiplayerLobbyPlayerNameEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI playerNameText;

        [SerializeField] private TextMeshProUGUI pingText;

        private AbstractNetworkClient.INetworkPlayer networkPlayer;

        private NetworkState state;

        public void setPlayer(NetworkState state)
        {
            this.state = state;

            setPlayerName(state.formattedPlayerName);
            updatePing();
        }

        public void updatePing()
        {
            setPing(state.getRTT());
        }

        private void setPlayerName(string name)
        {
            playerNameText.text = name;
        }

        private void setPing(int ping)
        {
            pingText.text = TextUtility.formatNumber(ping) + "ms";
        }
    }
}
