/*
 * Publishes the player's multiplayer status to Steam rich presence and to Discord activity. The
 * lobby and in-game setters record a private state, write the Steam keys when Steam is
 * initialized, and then share one Discord update that reads that state to pick its text; the
 * player-count update reuses the same Discord path. clear wipes both services. Every path except
 * clear reads the current room from the multiplayer controller, so those calls expect a connected
 * network client with a room.
 */
using System;
using Discord;
using Steamworks;
using UnityEngine;

public class RichPresenceManager
{
	private enum State
	{
		InLobby,
		InGame
	}

	/// <summary>
	/// Shared by all calls; setDiscordRichPresenceStatus reads it, so it must be set before the
	/// Discord update runs.
	/// </summary>
	private static State state = State.InLobby;

	public static void setStatusLobby()
	{
		// Without a network client nothing happens at all, not even the state change.
		if (CommandController.Instance.multiplayerController?.networkClient != null)
		{
			state = State.InLobby;
			// Clamped so a session with no network states yet still reports one player: zero
			// states gives 1.
			int playerCount = Mathf.Max(1, CommandController.Instance.multiplayerController.getNetworkStates().Count);
			string connectionString = SteamJoinGameHandler.getConnectionString();
			if (SteamManager.Initialized)
			{
				// Both the connect key and the player group use the connection string, so everyone
				// in the same session reports the same group.
				SteamFriends.SetRichPresence("connect", connectionString);
				// Values starting with '#' are Steam localization tokens rather than literal text.
				SteamFriends.SetRichPresence("steam_display", "#Status_InLobby");
				SteamFriends.SetRichPresence("roomname", CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().getCensoredName());
				SteamFriends.SetRichPresence("steam_player_group", connectionString);
				SteamFriends.SetRichPresence("steam_player_group_size", playerCount.ToString());
			}
			setDiscordRichPresenceStatus();
		}
	}

	public static void setStatusInGame()
	{
		state = State.InGame;
		if (SteamManager.Initialized)
		{
			SteamFriends.SetRichPresence("steam_display", "#Status_InMultiplayerGame");
		}
		setDiscordRichPresenceStatus();
	}

	public static void updatePlayerCount()
	{
		if (SteamManager.Initialized)
		{
			// Unlike the lobby path, this takes the count from the room rather than from the
			// network states, and it is not clamped.
			SteamFriends.SetRichPresence("steam_player_group_size", CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().getPlayerCount().ToString());
		}
		setDiscordRichPresenceStatus();
	}

	public static void clear()
	{
		if (SteamManager.Initialized)
		{
			SteamFriends.ClearRichPresence();
		}
		DiscordManager.Instance?.discord?.GetActivityManager().ClearActivity(delegate(Result result)
		{
			UnityEngine.Debug.Log("Clear Discord rich presence: " + result.ToString());
		});
	}

	private static void setDiscordRichPresenceStatus()
	{
		if (DiscordManager.Instance?.discord == null)
		{
			return;
		}
		int playerCount = Mathf.Max(1, CommandController.Instance.multiplayerController.getNetworkStates().Count);
		// Seconds since the Unix epoch, cast to int; it is recomputed on every update, so
		// Discord's elapsed time restarts each time.
		int startTimestamp = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		string stateText = "";
		string details = "";
		switch (state)
		{
		case State.InLobby:
			stateText = "In lobby";
			details = "Waiting for players...";
			break;
		case State.InGame:
			stateText = "Playing";
			details = CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().getCensoredName();
			break;
		}
		// The party id is the room's censored name and the join secret is the Steam connection
		// string, so a Discord join carries the same string Steam uses.
		DiscordManager.Instance?.discord.GetActivityManager().UpdateActivity(new Activity
		{
			State = stateText,
			Details = details,
			Timestamps = 
			{
				Start = startTimestamp
			},
			Assets = 
			{
				LargeImage = "parkitect_icon_large",
				LargeText = "Parkitect"
			},
			Party = 
			{
				Id = CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().getCensoredName(),
				Size = 
				{
					CurrentSize = playerCount,
					MaxSize = CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().getMaxPlayerCount()
				}
			},
			Secrets = 
			{
				Join = SteamJoinGameHandler.getConnectionString()
			},
			Instance = true
		}, delegate(Result result)
		{
			UnityEngine.Debug.Log("Updated Discord rich presence: " + result.ToString());
		});
	}
}
