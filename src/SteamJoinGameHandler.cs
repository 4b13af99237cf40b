/*
 * Converts the current multiplayer room into a join argument, and turns such arguments or Steam
 * rich-presence join requests back into a join. getConnectionString and parseConnectionString are
 * inverses. The argument is a JSON array of region connection string, room connection string and
 * room name, encoded as UTF-8, then Base64, and prefixed with joinGameArgumentString.
 * listenForInvitations must be called before Steam join requests reach handleInvitation.
 */
using MiniJSON;
using Steamworks;
using System.Collections.Generic;
using System.Text;
using System;

public class SteamJoinGameHandler
{
    /// <summary>
    /// Stored in a static field so the registered callback object stays referenced.
    /// </summary>
    private static Steamworks.Callback<GameRichPresenceJoinRequested_t> JoinRequested;

    public const string joinGameArgumentString = "-joinGame=";

    public static string getConnectionString()
    {
        // Returns null unless in multiplayer mode with both a current room and a current region.
        if (!CommandController.Instance.isInMultiplayerMode() || CommandController.Instance.multiplayerController?.networkClient?.getCurrentRoom() == null || CommandController.Instance.multiplayerController?.networkClient?.getCurrentRegion() == null)
            return (string) null;
        string str = Json.Serialize((object) new string[3]
        {
            CommandController.Instance.multiplayerController.networkClient.getCurrentRegion().getConnectionString(),
            CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().getConnectionString(),
            CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().getName()
        });
        return "-joinGame=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
    }

    public static bool parseConnectionString(
      string connectionString,
      out string regionConnectionString,
      out string roomConnectionString,
      out string roomName)
    {
        // All outputs are empty strings whenever false is returned. Invalid Base64 after the
        // prefix makes Convert.FromBase64String throw a FormatException instead.
        regionConnectionString = string.Empty;
        roomConnectionString = string.Empty;
        roomName = string.Empty;
        if (!connectionString.StartsWith("-joinGame="))
            return false;
        List<object> objectList = (List<object>) Json.Deserialize(Encoding.UTF8.GetString(Convert.FromBase64String(connectionString.Substring("-joinGame=".Length))));
        // Anything other than exactly three entries is rejected, and entries that are not strings
        // come out as null.
        if (objectList.Count != 3)
            return false;
        regionConnectionString = objectList[0] as string;
        roomConnectionString = objectList[1] as string;
        roomName = objectList[2] as string;
        return true;
    }

    public static void listenForInvitations()
    {
        JoinRequested = Callback<GameRichPresenceJoinRequested_t>.Create(OnJoinRequested);
    }

    private static void OnJoinRequested(GameRichPresenceJoinRequested_t callback)
    {
        // The inviting friend's display name is passed along for the confirmation window.
        string friendPersonaName = SteamFriends.GetFriendPersonaName(callback.m_steamIDFriend);
        handleInvitation(callback.m_rgchConnect, friendPersonaName);
    }

    public static void handleInvitation(string connectionString, string inviterName = null)
    {
        if (!parseConnectionString(connectionString, out string regionConnectionString, out string roomConnectionString, out string roomName))
            return;
        // While a GameController instance exists, a confirmation window is shown; otherwise the
        // join is triggered directly.
        if (GameController.Instance != null)
        {
            JoinGameRequestWindow.Instance.show(roomName, inviterName, regionConnectionString, roomConnectionString);
        }
        else
        {
            JoinGameRequestWindow.triggerJoinGame(regionConnectionString, roomConnectionString);
        }
    }
}
