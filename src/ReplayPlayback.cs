/*
 * Replays a recorded list of network messages through a ReplayNetworkClient so a session can be
 * rerun, and can re-record it as a new replay. Start wires up the client. After that, FixedUpdate,
 * or Update while time is frozen, calls progress. progress feeds every message whose timestamp has
 * been reached either into the local command queue or into the client, and blocks at each network
 * tick until that tick runs. Load, player setup, join, leave and checksum messages are handled
 * here instead of being forwarded. saveAndRejoin saves, unloads and reloads the park mid-replay to
 * exercise savegame loading, and OnGUI exposes speed, stop and completion controls.
 */
using System;
using UnityEngine.SceneManagement;

using UnityEngine;

public class ReplayPlayback : MonoBehaviour
{
    /// <summary>
    /// Set in Start to the most recently started playback.
    /// </summary>
    public static ReplayPlayback Instance;
    public ReplayCommands replay;
    public bool ignoreChecksum;
    public bool recapture;
    /// <summary>
    /// When 0 or higher, this replaces the header's connectionId as the connection treated as the
    /// local player.
    /// </summary>
    public int replayPlayerId = -1;
    private CommandRecorder commandRecorder;
    /// <summary>
    /// Longest stretch of replay time, in seconds, that progress lets pass with no message due.
    /// Larger gaps are skipped.
    /// </summary>
    private const float maximumTimeGap = 1f;
    /// <summary>
    /// Ensures only the first load command in the replay triggers a savegame load.
    /// </summary>
    private bool didLoadGameOnce;
    /// <summary>
    /// Set by a StartCommand or a running-game load. Until then, network ticks are forwarded
    /// without blocking playback.
    /// </summary>
    private bool replayGameStarted;
    /// <summary>
    /// Replay clock that is compared against each message's unscaledTime.
    /// </summary>
    private float replayTime;
    private float replaySpeed = 1f;
    /// <summary>
    /// Index of the next message to process in replay.messages.
    /// </summary>
    private int replayPosition;
    private bool boostMode;
    /// <summary>
    /// Value of gameRunning captured when saveAndRejoin stopped the game, and written back after
    /// the reload.
    /// </summary>
    private bool gameWasRunning;
    private bool replayCompleted;
    private string joinPlayerName;
    /// <summary>
    /// Connection whose messages are re-issued as locally created commands.
    /// </summary>
    private int playerConnectionId;
    private bool autoTestJoining;
    private int autoTestJoiningAtLogicTick;
    private bool autoResumeAfterJoining = true;
    private bool stopAtLogicTick;
    private int stopAtLogicTickCount;
    /// <summary>
    /// Tick command that progress is blocked on. It is cleared by onNetworkTickRun or by a failed
    /// dispatch of that tick.
    /// </summary>
    private NetworkTickCommand waitingForNetworkTickCommand;
    private string tempFilePath;
    /// <summary>
    /// Random generator state taken before the reload so the random sequence resumes from the same
    /// point afterwards.
    /// </summary>
    private RandomStateData randomState;
    private MultiplayerController multiplayerController;
    private ChecksumData checksumBeforeReload;
    private string lastOpenedSaveLocation;

    private void OnGUI()
    {
        // Draws a 200-pixel-wide panel along the right edge of the screen.
        GUILayout.BeginArea(new Rect((float) (Screen.width - 200), 0.0f, 200f, (float) Screen.height));
        // Kept so that setGameSpeed is only called when the speed actually changed this frame.
        float previousReplaySpeed = replaySpeed;
        GUILayout.Label("Replay speed: " + replaySpeed.ToString("F1"));
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("1", GUILayout.ExpandWidth(false)))
            replaySpeed = 1f;
        // The slider range collapses to zero once the replay has completed, which keeps it
        // stopped. Boost mode widens the range from 10 to 50.
        replaySpeed = GUILayout.HorizontalSlider(replaySpeed, 0.0f, replayCompleted ? 0.0f : (boostMode ? 50f : 10f));
        GUILayout.EndHorizontal();
        replaySpeed = MathUtility.roundToNearest(replaySpeed, 0.1f);
        bool wasBoostMode = boostMode;
        boostMode = GUILayout.Toggle(boostMode, "Boost mode");
        // Only the switch itself changes the speed: turning boost on jumps to 50, and turning it
        // off returns to 1.
        if (!wasBoostMode && boostMode)
            replaySpeed = 50f;
        else if (wasBoostMode && !boostMode)
            replaySpeed = 1f;
        GUILayout.Label("Time: " + replayTime.ToString());
        GUILayout.Label("Commands: " + replayPosition.ToString() + "/" + replay.messages.Count.ToString());
        if (recapture)
        {
            // The cast assumes the active client is the ReplayNetworkClient created in
            // startPlayback.
            int newCommandCount = ((ReplayNetworkClient) multiplayerController.networkClient).newCommandCount;
            GUILayout.BeginVertical();
            GUILayout.Label(" -- Recapturing -- ");
            GUILayout.Label("Recaptured Commands: " + commandRecorder.capturedCommands.ToString() + " (" + newCommandCount.ToString() + " new)");
            if (!replayCompleted && GUILayout.Button("Complete"))
                completeRecapture();
            GUILayout.EndVertical();
            GUILayout.BeginHorizontal();
            GUILayout.Label("Player ");
            joinPlayerName = GUILayout.TextField(joinPlayerName);
            // Records a synthetic join for the typed name into the recapture.
            if (GUILayout.Button("Join"))
                fakePlayerJoin(joinPlayerName);
            GUILayout.EndHorizontal();
        }
        if (replayCompleted)
            GUILayout.Label("Replay completed!");
        if (replaySpeed != previousReplaySpeed)
            GameController.Instance.setGameSpeed(replaySpeed, false, false, true);
        if (CommandController.Instance.isInMultiplayerMode())
        {
            GUILayout.BeginHorizontal();
            autoTestJoining = GUILayout.Toggle(autoTestJoining, "Join at tick");
            int previousJoinTick = autoTestJoiningAtLogicTick;
            // Typing a different tick also turns the toggle on. Text that does not parse sets the
            // tick to 0, which FixedUpdate ignores.
            if (int.TryParse(GUILayout.TextField(autoTestJoiningAtLogicTick.ToString()), out autoTestJoiningAtLogicTick))
                autoTestJoining |= previousJoinTick != autoTestJoiningAtLogicTick;
            GUILayout.EndHorizontal();
            autoResumeAfterJoining = GUILayout.Toggle(autoResumeAfterJoining, "Auto-resume");
            GUILayout.BeginHorizontal();
            stopAtLogicTick = GUILayout.Toggle(stopAtLogicTick, "Stop at tick");
            int tickCount = stopAtLogicTickCount;
            // Works the same way as the join tick, including resetting to 0 on text that does not
            // parse.
            if (int.TryParse(GUILayout.TextField(stopAtLogicTickCount.ToString()), out stopAtLogicTickCount))
                stopAtLogicTick |= tickCount != stopAtLogicTickCount;
            GUILayout.EndHorizontal();
            if (GUILayout.Button("Test savegame loading"))
                saveAndRejoin();
        }
        if (GUILayout.Button("Decode commands"))
        {
            // Logs each message with its index, without running it, skipping RTT, tick and
            // checksum commands.
            for (int index = 0; index < replay.messages.Count; ++index)
            {
                ReplayCommands.NetworkMessage message = replay.messages[index];
                AbstractCommand command = multiplayerController.networkClient.serializer.deserialize(message.message);
                if (!(command is RTTCommand) && !(command is NetworkTickCommand) && !(command is ReplayNetworkTickChecksumsCommand))
                    Debug.Log(index.ToString() + ": " + command);
            }
        }
        string status;
        // Completion takes precedence over waiting for a tick, which takes precedence over the
        // speed-based running or paused states.
        if (replayCompleted)
            status = "Completed";
        else if (waitingForNetworkTickCommand != null)
            status = "Running Sync";
        else if (replaySpeed > 0.0)
            status = "Running";
        else
            status = "Paused";
        GUILayout.Label("Status: " + status);
        // Outside recapture, Complete stops the replay and writes desync output for the current
        // network tick.
        if (!recapture && !replayCompleted && GUILayout.Button("Complete"))
        {
            ChecksumData checksumData = new ChecksumData();
            // Falls back to the previous network tick when the current one has no checksums yet.
            // Stacktraces are looked up the same way.
            if (!CommandController.Instance.desyncHelper.tryGetChecksumsForNetworkTick(multiplayerController.networkTickCount, out checksumData.checksums))
                CommandController.Instance.desyncHelper.tryGetChecksumsForNetworkTick(multiplayerController.networkTickCount - 1, out checksumData.checksums);
            if (!CommandController.Instance.desyncHelper.tryGetStacktracesForNetworkTick(multiplayerController.networkTickCount, out checksumData.stacktraces))
                CommandController.Instance.desyncHelper.tryGetStacktracesForNetworkTick(multiplayerController.networkTickCount - 1, out checksumData.stacktraces);
            CommandController.Instance.desyncHelper.logDesyncOutput(checksumData, default(Checksums), multiplayerController.logicTickCount, multiplayerController.networkTickCount);
            CommandController.Instance.desyncHelper.flush(false);
            replaySpeed = 0.0f;
            replayCompleted = true;
        }
        GUILayout.EndArea();
    }

    private void Start()
    {
        ReplayPlayback.Instance = this;
        if (recapture)
            commandRecorder = new CommandRecorder(FilePaths.getFolderPath("Desync") + "/recapture.replay");
        this.playerConnectionId = this.replay.header.connectionId;
        if (replayPlayerId >= 0)
            this.playerConnectionId = this.replayPlayerId;
        startPlayback();
    }

    private void startPlayback()
    {
        // Recapture always runs the client as host, whatever the recorded header says.
        ReplayNetworkClient client = new ReplayNetworkClient(new CommandSerializerProtoBuf(), replay.header.isHost || recapture, playerConnectionId);
        // Any running multiplayer session is stopped so that the replay client replaces it.
        if (CommandController.Instance.isInMultiplayerMode())
            CommandController.Instance.stopMultiplayer();
        CommandController.Instance.startMultiplayer(client, true);
        CommandController.Instance.multiplayerController.captureCommands = false;
        CommandController.Instance.multiplayerController.ignoreReplayChecksums = ignoreChecksum;
        client.start();
        // Commands sent outside the replay are recorded only during recapture.
        if (recapture)
            client.onSendNonReplayCommand += new ReplayNetworkClient.OnSendNonReplayCommandHandler(onSendNonReplayCommand);
        GameController.Instance.setGameSpeed(this.replaySpeed, false, false, true);
        if (!recapture)
            return;
        // The header is written once the client is running, before progress captures any message.
        commandRecorder.writeHeader(this.replay.header);
    }

    public void Update()
    {
        // Unity does not call FixedUpdate while Time.timeScale is 0, so Update drives progress
        // only then and FixedUpdate drives it otherwise.
        if (Time.timeScale != 0.0)
            return;
        progress();
    }

    public void FixedUpdate()
    {
        // The join test fires only once, because the flag is cleared after the first fixed step at
        // or past the target tick.
        if (autoTestJoining && autoTestJoiningAtLogicTick > 0 && CommandController.Instance.logicTickCount() >= autoTestJoiningAtLogicTick)
        {
            saveAndRejoin();
            autoTestJoining = false;
        }
        // Unlike the join test, this stays armed and pauses both the replay and the game on every
        // fixed step past the tick.
        if (stopAtLogicTick && stopAtLogicTickCount > 0 && CommandController.Instance.logicTickCount() >= stopAtLogicTickCount)
        {
            replaySpeed = 0f;
            GameController.Instance.setGameSpeed(0.0f, true, false, true);
        }
        progress();
    }

    private void progress()
    {
        // Nothing advances while paused, while blocked on a network tick, outside multiplayer
        // mode, or once the own player is marked desynced.
        if (replaySpeed <= 0.0 || waitingForNetworkTickCommand != null || !CommandController.Instance.isInMultiplayerMode() || CommandController.Instance.multiplayerController == null)
            return;
        if (CommandController.Instance.multiplayerController.ownState != null && CommandController.Instance.multiplayerController.ownState.desynced)
            return;
        // While the game is frozen, the replay clock runs on real time scaled by replaySpeed;
        // otherwise it follows the game's delta time.
        if (Time.timeScale == 0.0)
            replayTime += Time.unscaledDeltaTime * replaySpeed;
        else
            replayTime += Time.deltaTime;
        // Pushes replaySpeed back into the game whenever a running, uninterrupted game has drifted
        // from it.
        if (CommandController.Instance.multiplayerController.gameRunning && !CommandController.Instance.multiplayerController.gameInterrupted && replaySpeed != Time.timeScale)
        {
            Debug.Log("Re-Adjusted game speed from " + Time.timeScale.ToString() + " to " + replaySpeed.ToString());
            GameController.Instance.setGameSpeed(replaySpeed, true, false, true);
        }
        multiplayerController = CommandController.Instance.multiplayerController;
        int startPosition = replayPosition;
        while (multiplayerController != null && replayPosition < replay.messages.Count)
        {
            ReplayCommands.NetworkMessage message = replay.messages[replayPosition];
            // Caps idle gaps. At replayTime 5 with the next message at 20, the clock jumps to 19,
            // so that message is reached one second later.
            if (replayTime + maximumTimeGap < message.unscaledTime)
                replayTime = message.unscaledTime - maximumTimeGap;
            if (message.unscaledTime <= replayTime)
            {
                // Recapture copies each original message, with its original timestamp, before it
                // is executed.
                if (recapture)
                    commandRecorder.captureCommand(message.connectionId, message.message, message.unscaledTime);
                bool isOwnMessage = message.connectionId == this.playerConnectionId;
                AbstractCommand abstractCommand = multiplayerController.networkClient.serializer.deserialize(message.message);
                // Sender label used only for the log. Ordered commands append the name of the
                // player who issued them.
                string senderName = "unknown";
                NetworkState networkState;
                if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(message.connectionId, out networkState))
                {
                    senderName = networkState.playerName;
                    if (abstractCommand is OrderedCommand orderedCommand)
                    {
                        if (CommandController.Instance.multiplayerController.tryGetStateForPlayerID(orderedCommand.senderPlayerID, out NetworkState senderState))
                            senderName = senderName + " FROM " + senderState.playerName;
                        else
                            senderName += " FROM unknown";
                    }
                }
                if (!(abstractCommand is NetworkTickCommand) && !(abstractCommand is RTTCommand))
                    Debug.Log("[REPLAY] #" + replayPosition.ToString() + " " + (isOwnMessage ? ">>" : "<<") + " " + abstractCommand?.ToString() + " from #" + message.connectionId.ToString() + " (" + senderName + ")");
                // The position advances before the type checks, so each message, including those
                // that end the batch, is consumed once.
                ++replayPosition;
                // A load command ends the batch for this call, and only the first load in the
                // replay starts one.
                if (abstractCommand is LoadNewGameCommand loadNewGameCommand)
                {
                    if (!didLoadGameOnce)
                    {
                        didLoadGameOnce = true;
                        loadNewReplaySavegame(loadNewGameCommand);
                    }
                    break;
                }
                if (abstractCommand is LoadRunningGameCommand runningGameCommand)
                {
                    if (!didLoadGameOnce)
                    {
                        didLoadGameOnce = true;
                        loadRunningReplaySavegame(runningGameCommand);
                        replayGameStarted = true;
                    }
                    break;
                }
                // Replay-only bookkeeping commands are handled here, not forwarded to the client,
                // and each one ends the current batch.
                if (abstractCommand is ReplayPlayerLeftCommand replayPlayerLeftCommand)
                {
                    triggerReplayPlayerLeft(replayPlayerLeftCommand);
                    break;
                }
                if (abstractCommand is ReplayPlayerSetupCommand playerSetupCommand)
                {
                    triggerReplayPlayerSetup(playerSetupCommand);
                    break;
                }
                if (abstractCommand is ReplayPlayerJoinedCommand replayPlayerJoinedCommand)
                {
                    triggerReplayPlayerJoined(replayPlayerJoinedCommand);
                    break;
                }
                if (abstractCommand is ReplayNetworkTickChecksumsCommand checksumsCommand)
                {
                    // Host checksums are handed to the desync helper for comparison instead of
                    // being executed.
                    CommandController.Instance.desyncHelper.attachHostDesyncChecksums(checksumsCommand.checksums);
                    break;
                }
                if (abstractCommand is StartCommand)
                    replayGameStarted = true;
                // Once the game has started, each tick blocks further messages until
                // onNetworkTickRun reports it is about to run. The tick itself is still dispatched
                // below.
                if (abstractCommand is NetworkTickCommand networkTickCommand && replayGameStarted)
                {
                    waitingForNetworkTickCommand = networkTickCommand;
                    waitingForNetworkTickCommand.onBeforeCommandRun += onNetworkTickRun;
                }
                // Recorded desync notices are logged and dropped.
                if (abstractCommand is DesyncCommand desyncCommand)
                {
                    Debug.Log("[REPLAY] Skipped desync command: " + desyncCommand);
                    break;
                }
                // The local player's commands are re-issued through the command controller as
                // replay commands. Everyone else's go through the client as if received from that
                // connection.
                if (isOwnMessage)
                {
                    abstractCommand.isReplayCommand = true;
                    CommandController.Instance.addCommand(abstractCommand, null, true);
                }
                else
                {
                    try
                    {
                        multiplayerController.networkClient.internalProcessReceivedCommand(abstractCommand, message.connectionId);
                    }
                    catch (Exception ex)
                    {
                        // A failing command is logged and playback continues. If it was the
                        // awaited tick, the wait is released so progress cannot stall on it.
                        Debug.LogException(ex);
                        if (abstractCommand == waitingForNetworkTickCommand)
                        {
                            waitingForNetworkTickCommand.onBeforeCommandRun -= onNetworkTickRun;
                            waitingForNetworkTickCommand = null;
                        }
                    }
                }
                // Stops at the tick being waited on, even if later messages are already due.
                if (waitingForNetworkTickCommand != null)
                    break;
            }
            else
                break;
        }

        // Completion only triggers on a call that consumed the last message, not on later calls
        // that find the list already exhausted.
        if (startPosition < replayPosition && replayPosition >= replay.messages.Count)
        {
            Debug.Log("Replay completed");
            if (recapture)
            {
                this.commandRecorder?.flush();
                Debug.Log("Recapture commands flushed");
            }
            CommandController.Instance.desyncHelper.flush(false);
            replaySpeed = 0f;
            replayCompleted = true;
        }
    }

    /// <summary>
    /// One-shot handler that unsubscribes and releases the wait. It then moves the replay clock
    /// ahead by two fixed steps scaled by game speed, for example 0.02 × 2 × 1 = 0.04 seconds.
    /// </summary>
    private void onNetworkTickRun(AbstractCommand command)
    {
        command.onBeforeCommandRun -= onNetworkTickRun;
        waitingForNetworkTickCommand = null;
        replayTime += Time.fixedDeltaTime * 2f * multiplayerController.gameSpeed;
    }

    /// <summary>
    /// Copies every remaining message into the recapture without executing it, then flushes the
    /// recorder and marks the replay complete.
    /// </summary>
    private void completeRecapture()
    {
        for (; replayPosition < replay.messages.Count; ++replayPosition)
        {
            ReplayCommands.NetworkMessage message = replay.messages[replayPosition];
            commandRecorder.captureCommand(message.connectionId, message.message, message.unscaledTime);
        }
        Debug.Log("Replay completed manually");
        this.commandRecorder?.flush();
        Debug.Log("Recapture commands flushed");
        replaySpeed = 0.0f;
        replayCompleted = true;
    }

    private void fakePlayerJoin(string name)
    {
        // The new id is at least 2 and one above every known player id; with players 1 and 3 it
        // becomes 4.
        int playerId = 2;
        foreach (AbstractNetworkClient.INetworkPlayer current in multiplayerController.networkClient.getPlayers())
            playerId = Mathf.Max(playerId, current.getID() + 1);
        foreach (NetworkState networkState in multiplayerController.getNetworkStates())
            playerId = Mathf.Max(playerId, networkState.player.getID() + 1);
        ReplayPlayerJoinedCommand playerJoinedCommand = new ReplayPlayerJoinedCommand(playerId);
        byte[] joinedMessage = CommandController.Instance.commandSerializer.serialize(playerJoinedCommand);
        // The join is recorded on connection 0 at the current replay time, and the registration
        // 0.02 seconds later, so a later playback sees them in that order.
        commandRecorder.captureCommand(0, joinedMessage, replayTime);
        AbstractNetworkClient.INetworkPlayer player = multiplayerController.networkClient.getPlayer(playerId);
        RegisterPlayerCommand registerPlayerCommand = new RegisterPlayerCommand(Application.platform, name, "", (byte) playerId)
        {
            sender = player
        };
        byte[] registerMessage = CommandController.Instance.commandSerializer.serialize(registerPlayerCommand);
        commandRecorder.captureCommand(playerId, registerMessage, replayTime + 0.02f);
        // The registration is also fed to the live client as if that player had sent it.
        multiplayerController.networkClient.processReceivedCommand(registerMessage, playerId);
    }

    private void onSendNonReplayCommand(AbstractCommand command, AbstractNetworkClient.INetworkPlayer toPlayer = null)
    {
        // After completion, sends are only reported as errors. Directed sends are not recorded;
        // broadcasts are recorded under the sender's id at the current replay time.
        if (replayCompleted)
        {
            Debug.LogError((object) ("Tried to send command after replay completed: " + command));
        }
        else
        {
            if (toPlayer != null)
                return;
            Debug.Log((object) ("[REPLAY:NEW] >> " + command));
            commandRecorder.captureCommand(command.sender.getID(), CommandController.Instance.commandSerializer.serialize(command), replayTime);
        }
    }

    private void triggerReplayPlayerLeft(ReplayPlayerLeftCommand replayPlayerLeftCommand)
    {
        Debug.Log((object) ("[REPLAY] player left: " + replayPlayerLeftCommand.connectionID.ToString()));
        (multiplayerController.networkClient as ReplayNetworkClient).triggerReplayPlayerLeft(replayPlayerLeftCommand.connectionID);
    }

    private void triggerReplayPlayerSetup(ReplayPlayerSetupCommand replayPlayerSetupCommand)
    {
        // The local replay connection becomes the host state. Any other connection gets a new
        // replay player, which is registered only when its playerID is above 0.
        if (replayPlayerSetupCommand.connectionID == playerConnectionId)
        {
            Debug.Log((object) ("[REPLAY] player setup as HOST: " + replayPlayerSetupCommand.connectionID.ToString()));
            multiplayerController.setupHostState(multiplayerController.networkClient.getOwnPlayer(), replayPlayerSetupCommand.playerName, replayPlayerSetupCommand.playerID);
        }
        else
        {
            Debug.Log((object) ("[REPLAY] player setup as CLIENT: " + replayPlayerSetupCommand.connectionID.ToString()));
            ReplayNetworkClient.ReplayNetworkPlayer player = new ReplayNetworkClient.ReplayNetworkPlayer(replayPlayerSetupCommand.connectionID, false);
            (multiplayerController.networkClient as ReplayNetworkClient).addPlayer(player);
            if (replayPlayerSetupCommand.playerID > 0)
                multiplayerController.onRegisterPlayer(Application.platform, player, replayPlayerSetupCommand.playerID, replayPlayerSetupCommand.playerName, replayPlayerSetupCommand.playerIdentifierHash);
        }
    }

    private void triggerReplayPlayerJoined(
      ReplayPlayerJoinedCommand replayPlayerJoinedCommand)
    {
        // For the local connection, a placeholder host state with id 0 is set up before the client
        // is told about the join.
        if (replayPlayerJoinedCommand.connectionID == playerConnectionId)
        {
            Debug.Log((object) ("[REPLAY] player join as HOST: " + replayPlayerJoinedCommand.connectionID.ToString()));
            multiplayerController.setupHostState(multiplayerController.networkClient.getOwnPlayer(), "Joining replay...", 0);
        }
        Debug.Log((object) ("[REPLAY] player joined: " + replayPlayerJoinedCommand.connectionID.ToString()));
        (multiplayerController.networkClient as ReplayNetworkClient).triggerReplayPlayerJoined(replayPlayerJoinedCommand.connectionID, replayPlayerJoinedCommand.connectionID == playerConnectionId);
    }

    private void prepareLoadSavegame(out NiceIO.NPath savegameFile) => savegameFile = (NiceIO.NPath) null;

    private void loadNewReplaySavegame(LoadNewGameCommand loadNewGameCommand)
    {
        NiceIO.NPath savegameFile;
        prepareLoadSavegame(out savegameFile);
        // Without a savegame file, the load command is consumed and nothing is loaded.
        if (savegameFile == (NiceIO.NPath) null)
            return;
        // Loads with the command's park settings, and onReplaySavegameLoaded resumes playback once
        // the park is ready.
        Loader.Instance.loadSavegame(savegameFile.ToString(), GameController.GameMode.NORMAL, loadNewGameCommand.getParkSettings(), false, loadNewGameCommand.getNewPark(), false, onReplaySavegameLoaded, default(SerializationContext.Context));
    }

    private void loadRunningReplaySavegame(LoadRunningGameCommand loadRunningGameCommand)
    {
        NiceIO.NPath savegameFile;
        prepareLoadSavegame(out savegameFile);
        if (savegameFile == (NiceIO.NPath) null)
            return;
        // Tick counters, speed and tick length are handed to the controller before loading.
        // onRunningGameJoined runs after the park has loaded.
        multiplayerController.prepareJoinRunningGame(loadRunningGameCommand.getLogicTickCount(), loadRunningGameCommand.getNetworkTickCount(), loadRunningGameCommand.getFixedUpdateTickCount(), loadRunningGameCommand.getGameSpeed(), loadRunningGameCommand.getAdaptiveTickLength());
        Loader.Instance.loadSavegame(savegameFile.ToString(), GameController.GameMode.NORMAL, (ParkSettings) null, false, false, false, (GameController.OnParkLoadedHandler) (park =>
        {
            onReplaySavegameLoaded(park);
            multiplayerController.onRunningGameJoined(loadRunningGameCommand.getGameSpeed());
        }), SerializationContext.Context.Multiplayer);
    }

    private void onReplaySavegameLoaded(Park park)
    {
        // Reapplies the checksum option and restores gameRunning as last captured by a
        // save-and-rejoin, which is false if none ran. It then resumes at normal speed.
        SceneManager.MoveGameObjectToScene(gameObject, SceneManager.GetActiveScene());
        Debug.LogWarning("[REPLAY] Savegame loaded");
        multiplayerController.ignoreReplayChecksums = ignoreChecksum;
        multiplayerController.gameRunning = gameWasRunning;
        replaySpeed = 1f;
    }

    /// <summary>
    /// Defers the save and reload to the controller's next OnBeforeNewNetworkTickStarted event. The
    /// handler removes itself after one run.
    /// </summary>
    public void saveAndRejoin() => CommandController.Instance.multiplayerController.OnBeforeNewNetworkTickStarted += new MultiplayerController.OnBeforeNewNetworkTickStartedHandler(OnBeforeNewNetworkTickStarted);

    private void OnBeforeNewNetworkTickStarted()
    {
        // Stops the game and the replay first so nothing advances while saving.
        gameWasRunning = multiplayerController.gameRunning;
        multiplayerController.gameRunning = false;
        replaySpeed = 0f;
        // Both objects are marked to survive quitGame and the scene load, and onSavegameLoaded
        // moves them back into the active scene.
        DontDestroyOnLoad((UnityEngine.Object) gameObject);
        DontDestroyOnLoad((UnityEngine.Object) multiplayerController.gameObject);
        multiplayerController.OnBeforeNewNetworkTickStarted -= new MultiplayerController.OnBeforeNewNetworkTickStartedHandler(OnBeforeNewNetworkTickStarted);
        // The controller stays disabled until onSavegameLoaded re-enables it.
        multiplayerController.enabled = false;
        // The random state is taken before saving and restored after loading, so random results
        // continue from the same point.
        randomState = RandomGenerator.getState();
        Debug.Log((object) ("SAVE AT " + ParkInfo.ParkTimeDouble.ToString("R") + " / " + multiplayerController.logicTickCount.ToString()));
        // Kept here and written back after the reload.
        lastOpenedSaveLocation = ScriptableSingleton<DebugPreferences>.Instance.lastOpenedSaveLocation;
        // Unique temporary .park path, which onSavegameLoaded deletes again.
        tempFilePath = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + ".park";
        GameController.Instance.saveGame(tempFilePath, false, false, SerializationContext.Context.Multiplayer, true, (GameController.OnSaveCompleted) null);
        multiplayerController.joinedThisNetworkTick = true;
        checksumBeforeReload = multiplayerController.calculateCurrentChecksumData();
        ObjectEventManager.cleanup();
        GameController.Instance.quitGame();
        // Reloads the temporary file in the same multiplayer serialization context it was just
        // saved with. onSavegameLoaded finishes the rejoin.
        Loader.Instance.loadSavegame(tempFilePath, GameController.GameMode.NO_OVERRIDE, (ParkSettings) null, false, false, false, new GameController.OnParkLoadedHandler(onSavegameLoaded), SerializationContext.Context.Multiplayer);
    }

    private void onSavegameLoaded(Park park)
    {
        // A fresh desync helper is set up for the reloaded park.
        CommandController.Instance.setupDesyncHelper();
        ScriptableSingleton<DebugPreferences>.Instance.lastOpenedSaveLocation = lastOpenedSaveLocation;
        System.IO.File.Delete(tempFilePath);
        SceneManager.MoveGameObjectToScene(gameObject, SceneManager.GetActiveScene());
        SceneManager.MoveGameObjectToScene(multiplayerController.gameObject, SceneManager.GetActiveScene());
        RandomGenerator.loadState(randomState);
        Debug.Log((object) ("RESTORE AT " + ParkInfo.ParkTimeDouble.ToString("R")));
        multiplayerController.gameRunning = gameWasRunning;
        // Resumes at speed 1 or stays paused, depending on the Auto-resume toggle. The controller
        // is re-enabled last.
        replaySpeed = autoResumeAfterJoining ? 1f : 0f;
        GameController.Instance.setGameSpeed(replaySpeed, false, false, true);
        multiplayerController.enabled = true;
        Debug.Log((object) "Continue replay");
    }
}
