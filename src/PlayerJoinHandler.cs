/*
 * Brings a new player into a running game over several network ticks. start subscribes to
 * OnBeforeNewNetworkTickStarted. The first tick without long-running operations swaps that handler
 * for the savegame step and sends the join, navmesh restart and visibility grid restart commands.
 * On the next tick the handler unsubscribes, records the tick counters, game speed and adaptive
 * tick length, and saves to a temporary file. A successful save is uploaded, and its URL is sent
 * with the recorded values to the joining player in LoadRunningGameCommand. A failed save or a
 * failed upload kicks that player.
 */
using UnityEngine;
using System;
using System.IO;

using static AbstractNetworkClient;
using Parkitect.UI;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class PlayerJoinHandler {
	private NetworkState networkState;

    /// <summary>
    /// Captured in startCreatingSavegame and sent in onSavegameUploaded, so the joining player
    /// resumes from the counters taken when the save began.
    /// </summary>
    private int networkTickCount;
    private int logicTickCount;
    private int fixedUpdateTickCount;
    private float gameSpeed;
    private int adaptiveTickLength;

    public PlayerJoinHandler(NetworkState networkState) {
        this.networkState = networkState;
    }

    public void start() {
        CommandController.Instance.multiplayerController.OnBeforeNewNetworkTickStarted += waitForNextNetworkTick;
    }

    private void waitForNextNetworkTick() {
        // Returning while still subscribed makes the handler try again on the next network tick.
        if(CommandController.Instance.multiplayerController.hasRunningLongDurationOperations()) {
            return;
        }

        // Swapping handlers makes the save run one tick after the commands sent below.
        CommandController.Instance.multiplayerController.OnBeforeNewNetworkTickStarted -= waitForNextNetworkTick;
        CommandController.Instance.multiplayerController.OnBeforeNewNetworkTickStarted += startCreatingSavegame;

        CommandController.Instance.multiplayerController.sendCommand(new PlayerJoiningRunningGameCommand(this.networkState.playerID));

        CommandController.Instance.multiplayerController.sendCommand(new NavmeshRestartCommand());
        CommandController.Instance.multiplayerController.sendCommand(new VisibilityGridRestartCommand());
    }

    private void startCreatingSavegame() {
        CommandController.Instance.multiplayerController.OnBeforeNewNetworkTickStarted -= startCreatingSavegame;
        // The lookup is used only for the log line; the join continues even if no state is found.
        if(CommandController.Instance.multiplayerController.tryGetStateForNetworkID(networkState.player.getID(), out NetworkState state)) {
            Debug.Log("Preparing join of player #" + state.playerID + ": " + state.playerName);
        }

        Debug.Log("Creating savegame at logic tick #" + CommandController.Instance.logicTickCount() + " and network tick #" + CommandController.Instance.networkTickCount());
        // create a savegame in a temp location
        this.networkTickCount = CommandController.Instance.multiplayerController.networkTickCount;
        this.logicTickCount = CommandController.Instance.multiplayerController.logicTickCount;
        this.fixedUpdateTickCount = CommandController.Instance.multiplayerController.fixedUpdateTickCount;
        this.gameSpeed = CommandController.Instance.multiplayerController.gameSpeed;
        this.adaptiveTickLength = CommandController.Instance.multiplayerController.adaptiveLogicTicksPerNetworkTick;

        // A fresh GUID gives each join its own file in the system temp folder.
        string savegamePath = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + ".park";
        GameController.Instance.saveGame(savegamePath, true, false, SerializationContext.Context.Multiplayer, true,
            onGameSaved);

    }

    private void onGameSaved(string filePath, bool success) {
        if(!success) {
            // A failed save ends the join: the joining player is kicked, so it stops waiting.
            CommandController.Instance.multiplayerController.kickPlayer(networkState.player);
            return;
        }
        // The upload reports back through the two callbacks.
        CommandController.Instance.multiplayerController.uploadSavegame(filePath, this.onSavegameUploaded, this.onSavegameUploadFailed);
    }

    private void onSavegameUploaded(string savegameUrl) {
        // send savegame url to client to load game
        CommandController.Instance.multiplayerController.sendCommand(new LoadRunningGameCommand(savegameUrl, this.logicTickCount,
            this.networkTickCount, this.fixedUpdateTickCount, this.gameSpeed, this.adaptiveTickLength), networkState.player, true);
    }

    /// <summary>
    /// Any upload failure ends the join the same way a failed save does.
    /// </summary>
    private void onSavegameUploadFailed(string errorMessage) {
        CommandController.Instance.multiplayerController.kickPlayer(networkState.player);
    }
}
