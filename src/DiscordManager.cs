/*
 * Keeps one persistent Discord SDK connection for rich presence and join requests, and runs its
 * callbacks every frame. The connection is made when the component is added. If it can't be made
 * or later fails, the object destroys itself and the next Instance access creates a new one. Join
 * requests that arrive through Discord are passed to the Steam join handler.
 */
using Discord;
using Steamworks;
using UnityEngine;

public class DiscordManager : MonoBehaviour
{
    private const long DISCORD_CLIENT_ID = 0L; // YOUR_DISCORD_APPLICATION_ID

    private static DiscordManager __instance;

    public static DiscordManager Instance
    {
        get
        {
            // Returns null while the debug preference turns the integration off, so callers must
            // check for null.
            if (!ScriptableSingleton<DebugPreferences>.Instance.enableDiscordIntegration)
            {
                return null;
            }

            if (__instance == null)
            {
                GameObject go = new GameObject("DiscordManager");
                // Survives scene loads, so one connection lasts the whole session.
                DontDestroyOnLoad(go);

                __instance = go.AddComponent<DiscordManager>();
            }

            return __instance;
        }
    }

    public Discord.Discord discord { get; private set; }

    private DiscordManager()
    {
        try
        {
            // NoRequireDiscord lets startup continue without a running Discord client; a
            // ResultException leaves discord null.
            discord = new Discord.Discord(DISCORD_CLIENT_ID, (ulong) CreateFlags.NoRequireDiscord);
        }
        catch (ResultException)
        {
            Debug.Log("Discord not available");
            return;
        }

        if (SteamManager.Initialized)
        {
            // Registers the Steam app ID with Discord only when Steam is initialized.
            discord.GetActivityManager().RegisterSteam(SteamUtils.GetAppID().m_AppId);
        }

        discord.GetActivityManager().OnActivityJoin += secret =>
        {
            Debug.Log("Join " + secret);
            SteamJoinGameHandler.handleInvitation(secret);
        };
    }

    private void Update()
    {
        try
        {
            discord?.RunCallbacks();
        }
        catch (ResultException e)
        {
            // Any non-Ok result drops the connection, and the null check below then destroys the
            // object.
            if (e.Result != Discord.Result.Ok)
            {
                discord.Dispose();
                discord = null;
            }
        }

        if (discord == null)
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (discord != null)
        {
            //clear rich presence, so when we exit the game no "In game" is shown anymore
            discord.GetActivityManager().ClearActivity(result => { Debug.Log("Clear Discord rich presence: " + result); });
            discord.Dispose();
        }

        __instance = null;
    }
}
