/*
 * Keeps one session object that is created on first access and survives scene loads. The loader
 * stores a pending multiplayer invitation here, and on quit the object adds this run's real time
 * to the saved total play time.
 */
using UnityEngine;

public class GameSessionManager : MonoBehaviour
{
    private static GameSessionManager __instance;
    public bool hasQuitCampaignScenario = false;

    public static GameSessionManager Instance
    {
        get
        {
            // Created lazily on first access, with DontDestroyOnLoad so the state survives scene
            // changes.
            if (__instance == null)
            {
                GameObject go = new GameObject("GameSessionManager");
                __instance = go.AddComponent<GameSessionManager>();
                DontDestroyOnLoad(go);
            }

            return __instance;
        }
    }

    public bool triggerInvitationToMultiplayerGame = false;
    public string regionConnectionString;
    public string roomConnectionString;

    void OnApplicationQuit()
    {
        // The cast drops the fraction: a run of 3599.9 s adds 3599.
        Settings.Instance.totalPlayTime += (int) Time.realtimeSinceStartup;
        Settings.Instance.save();
    }
}
