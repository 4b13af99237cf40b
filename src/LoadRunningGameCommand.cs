/*
 * Carries the savegame location, three tick counters, game speed and adaptive tick length that a
 * peer needs to join a game already in progress. The constructor fills every field. run hands all
 * of them to the multiplayer controller's joinRunningGame, and the getters give other code read
 * access to the same values. When the isOwnCommand flag is set, run does nothing.
 */
using UnityEngine;

[System.Serializable]
class LoadRunningGameCommand : ConnectionCommand
{
    [SerializeField]
    private string savegameUrl;
    [SerializeField]
    private int logicTickCount;
    [SerializeField]
    private int networkTickCount;
    [SerializeField]
    private int fixedUpdateTickCount;
    [SerializeField]
    private float gameSpeed;
    [SerializeField]
    private int adaptiveTickLength;

    public override bool isOnlineOnlyCommand()
    {
        return true;
    }

    /// <summary>
    /// Leaves every field at its default: null for the URL, 0 for the counters and 0f for the
    /// speed.
    /// </summary>
    public LoadRunningGameCommand()
    {
    }

    public LoadRunningGameCommand(string savegameUrl, int logicTickCount, int networkTickCount,
        int fixedUpdateTickCount, float gameSpeed, int adaptiveTickLength)
    {
        this.savegameUrl = savegameUrl;
        this.logicTickCount = logicTickCount;
        this.networkTickCount = networkTickCount;
        this.fixedUpdateTickCount = fixedUpdateTickCount;
        this.gameSpeed = gameSpeed;
        this.adaptiveTickLength = adaptiveTickLength;
    }

    public override void run()
    {
        // Only instances where isOwnCommand is not set pass the values on to joinRunningGame.
        if (isOwnCommand)
        {
            return;
        }

        CommandController.Instance.multiplayerController.joinRunningGame(savegameUrl, logicTickCount, networkTickCount,
            fixedUpdateTickCount, gameSpeed, adaptiveTickLength);
    }

    public int getLogicTickCount()
    {
        return logicTickCount;
    }

    public int getNetworkTickCount()
    {
        return networkTickCount;
    }

    public int getFixedUpdateTickCount()
    {
        return fixedUpdateTickCount;
    }

    public float getGameSpeed()
    {
        return gameSpeed;
    }

    public int getAdaptiveTickLength()
    {
        return adaptiveTickLength;
    }
}
