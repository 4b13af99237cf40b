/*
 * Routes commands either to the network or to immediate local execution, depending on whether the
 * mode is ONLINE or OFFLINE, and switches between the two modes. Starting multiplayer creates a
 * MultiplayerController from the asset manager and gives it a network client; stopping multiplayer
 * kills that controller. Offline, tick itself drives the synchronized updates, the visibility grid
 * and pathfinding, and commands run at once as if sent by player 0, the master. The class also
 * keeps named custom command handlers and the command serializer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CommandController : MonoBehaviour
{
    /// <summary>
    /// Offline tick period, in fixed updates, for visibility grid syncs. With
    /// pathfindingSchedulerTicks at 25, both jobs run together on counts that are multiples of 50,
    /// such as 0, 50 and 100.
    /// </summary>
    private const int visibilityGridTicks = 10;
    private const int pathfindingSchedulerTicks = 25;

    private static CommandController __instance;
    
    public static CommandController Instance
    {
        get
        {
            // On first access the controller is created from the asset manager's prefab, and
            // DontDestroyOnLoad keeps it across scene loads.
            if (__instance == null)
            {
                __instance = Instantiate(ScriptableSingleton<AssetManager>.Instance.commandController);
                DontDestroyOnLoad(__instance.gameObject);
            }

            return __instance;
        }
    }

    public enum GameMode
    {
        OFFLINE,
        ONLINE,
    }

    /// <summary>
    /// Set as the sender of every command run offline; it reports ID 0 and that it is the master.
    /// </summary>
    private OfflinePlayer offlinePlayer = new OfflinePlayer();
    
    public delegate void CustomCommandHandler(string identifier, byte[] data);
    public delegate void OnBeforeChangingGameModeHandler(GameMode gameMode);
    public delegate void OnGameModeChangedHandler(GameMode gameMode);
    
    private GameMode gameMode;

    public event OnBeforeChangingGameModeHandler onBeforeChangingGameMode;
    public event OnGameModeChangedHandler onGameModeChanged;
    public MultiplayerController multiplayerController { get; private set; }

    public DesyncHelper desyncHelper { get; private set; }

    /// <summary>
    /// Maps each custom command identifier to exactly one handler; registering a second handler for
    /// the same identifier throws.
    /// </summary>
    private Dictionary<string, CustomCommandHandler> identifierCommandHandlerAssoc =
        new Dictionary<string, CustomCommandHandler>();

    public ICommandSerializer commandSerializer { get; private set; }
    
    public bool isInMultiplayerMode()
    {
        return gameMode == GameMode.ONLINE;
    }

    public int logicTickCount()
    {
        if (!isInMultiplayerMode())
        {
            return ObjectEventManager.Instance.fixedUpdateCount;
        }

        return multiplayerController.logicTickCount;
    }

    public int networkTickCount()
    {
        if (!isInMultiplayerMode())
        {
            return 0;
        }

        return multiplayerController.networkTickCount;
    }

    private bool isFirstCall = true;

    /// <summary>
    /// Offline, the game counts as paused when game speed is 0. Online, only the multiplayer
    /// controller's pause flag counts and game speed is ignored. With no GameController yet, this
    /// reports false.
    /// </summary>
    public bool gameIsPaused
    {
        get
        {
            if (GameController.Instance == null)
            {
                return false;
            }

            if (!isInMultiplayerMode() && GameController.Instance.getGameSpeed() == 0f)
            {
                return true;
            }

            return isInMultiplayerMode() && multiplayerController.multiplayerGameIsPaused;
        }
    }

    /// <summary>
    /// desyncHelper is nulled after cleanup so that the next setupDesyncHelper creates a new one;
    /// OnApplicationQuit cleans up but keeps the reference.
    /// </summary>
    public void cleanup()
    {
        desyncHelper?.cleanup();
        desyncHelper = null;
    }

    private void OnApplicationQuit()
    {
        desyncHelper?.cleanup();
    }

    private void Awake()
    {
        // The ProtoBuf serializer is the default, and prepareDefaultMultiplayer passes it to the
        // network client it creates.
        commandSerializer = new CommandSerializerProtoBuf();
    }

    /// <summary>
    /// Returns the same command it was given. Offline, the command runs immediately on this
    /// machine. Online, ordered commands go to sendCommand without toPlayer and reliable; only
    /// other commands pass those two values along.
    /// </summary>
    public T addCommand<T>(T command, AbstractNetworkClient.INetworkPlayer toPlayer = null, bool reliable = true)
        where T : AbstractCommand
    {
        // Commands that are solely for online multiplayer, won't be triggered in offline mode
        if (gameMode == GameMode.OFFLINE && command.isOnlineOnlyCommand())
        {
            return command;
        }

        if (isInMultiplayerMode())
        {
            var orderedCommand = command as OrderedCommand;
            if (orderedCommand != null)
            {
                multiplayerController.sendCommand(orderedCommand);
            }
            else
            {
                multiplayerController.sendCommand(command, toPlayer, reliable);
            }
        }
        else
        {
            triggerOfflineCommand(command);
        }

        return command;
    }

    public void addCustomCommand(string identifier, byte[] data)
    {
        addCommand(new CustomCommand(identifier, data));
    }

    /// <summary>
    /// Acts only online, registering the type with the network client's serializer; offline, the
    /// call does nothing.
    /// </summary>
    public void registerCommandType<T>() where T : AbstractCommand
    {
        if (isInMultiplayerMode())
        {
            multiplayerController.networkClient.serializer.registerCommandType<T>();
        }
    }

    public void registerCustomCommand(string identifier, CustomCommandHandler customCommandHandler)
    {
        if (identifierCommandHandlerAssoc.ContainsKey(identifier))
        {
            throw new Exception(
                "A custom command with identifier \"" + identifier + "\" has already been registered");
        }

        identifierCommandHandlerAssoc.Add(identifier, customCommandHandler);
    }

    /// <summary>
    /// Removal needs both the identifier and the handler registered for it. An unknown identifier
    /// throws KeyNotFoundException, and a different handler throws and leaves the entry in place.
    /// </summary>
    public void unregisterCustomCommand(string identifier, CustomCommandHandler customCommandHandler)
    {
        CustomCommandHandler customCommandHandlerReference;
        if (!identifierCommandHandlerAssoc.TryGetValue(identifier, out customCommandHandlerReference))
        {
            throw new KeyNotFoundException(
                "There is no custom command with identifier \"" + identifier + "\" registered");
        }

        if (customCommandHandlerReference != customCommandHandler)
        {
            throw new Exception(
                "Registered custom command handler with identifier \"" + identifier +
                "\" does not equal the one provided as customCommandHandler");
        }

        identifierCommandHandlerAssoc.Remove(identifier);
    }

    /// <summary>
    /// Unknown identifiers and null handlers are ignored without error, so a custom command
    /// triggered before its handler is registered has no effect.
    /// </summary>
    internal void triggerCustomCommand(string identifier, byte[] data)
    {
        CustomCommandHandler customCommandHandler;
        if (!identifierCommandHandlerAssoc.TryGetValue(identifier, out customCommandHandler) || customCommandHandler == null)
        {
            return;
        }

        customCommandHandler.Invoke(identifier, data);
    }

    /// <summary>
    /// Sets the flags and the sender first, then runs the lifecycle hooks in the order
    /// onBeforeSend, onBeforeRun, run, onAfterRun, all within this call.
    /// </summary>
    private T triggerOfflineCommand<T>(T command) where T : AbstractCommand
    {
        command.isCalledFromSync = true;
        command.sender = offlinePlayer;
        command.isOwnCommand = true;
        
        command.onBeforeSend();
        command.onBeforeRun();
        command.run();
        command.onAfterRun();

        return command;
    }

    internal void prepareDefaultMultiplayer()
    {
        if (isInMultiplayerMode())
        {
            return;
        }
        
        startMultiplayer(new PhotonNetworkClient(commandSerializer));
    }

    internal void setupDesyncHelper()
    {
        if (desyncHelper == null)
        {
            desyncHelper = new DesyncHelper();
            desyncHelper.setup();
        }
    }

    /// <summary>
    /// The steps run in this order: the desync helper is created if it is missing, and an existing
    /// session is stopped. onBeforeChangingGameMode then fires while the old mode is still set.
    /// Finally the new controller is created and configured before onGameModeChanged fires, so
    /// listeners of that event can already use multiplayerController.
    /// </summary>
    internal void startMultiplayer(AbstractNetworkClient networkClient, bool isReplayMode = false)
    {
        setupDesyncHelper();
        
        if (gameMode == GameMode.ONLINE)
        {
            stopMultiplayer();
        }
        
        onBeforeChangingGameMode?.Invoke(GameMode.ONLINE);
        Debug.Log("Switching from " + gameMode + " to " + GameMode.ONLINE);
        gameMode = GameMode.ONLINE;

        multiplayerController = Instantiate(ScriptableSingleton<AssetManager>.Instance.multiplayerController);
        DontDestroyOnLoad(multiplayerController.gameObject);
        multiplayerController.setNetworkClient(networkClient);
        multiplayerController.setReplayMode(isReplayMode);
        
        onGameModeChanged?.Invoke(gameMode);

        // Only the first start in this controller's lifetime turns these stack trace flags off;
        // later starts leave them at whatever values they have then.
        if (isFirstCall)
        {
            isFirstCall = false;

            Global.MULTIPLAYER_STORE_STACKTRACES = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_DEEP = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_JOBS = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_MONEY = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_STATS = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_BEHAVIOURS = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_LONG_TERM_PLANS = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_POSITIONS = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_HAPPINESS = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_TIREDNESS = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_HUNGER = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_THIRST = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_IMMERSION = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_NAUSEA = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_MONEY = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_CLEANLINESS = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_PRICE_SATISFACTION = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_RANDOM = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_RANDOM_MAIN = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_RANDOM_AI = false;
            Global.MULTIPLAYER_STORE_STACKTRACES_RANDOM_PATHFINDING = false;
        }
    }

    internal void connect()
    {
        
    }

    /// <summary>
    /// onBeforeChangingGameMode fires before cleanup and before the controller is killed, so
    /// listeners still see the online state; onGameModeChanged fires last, with OFFLINE.
    /// </summary>
    internal void stopMultiplayer()
    {
        onBeforeChangingGameMode?.Invoke(GameMode.OFFLINE);
        cleanup();

        Debug.Log("Switching from " + gameMode + " to " + GameMode.OFFLINE);
        gameMode = GameMode.OFFLINE;

        if (multiplayerController != null)
        {
            multiplayerController.Kill();
            multiplayerController = null;
        }

        onGameModeChanged?.Invoke(gameMode);
    }

    /// <summary>
    /// Online, this does nothing. Offline, synchronized updates run on every call, and modulo
    /// checks on fixedUpdateCount choose the periodic jobs: at count 30 only the visibility grid
    /// syncs, at 75 only pathfinding runs, and at 50 both run.
    /// </summary>
    internal void tick()
    {
        if (!isInMultiplayerMode())
        {
            ObjectEventManager.Instance.triggerSynchronizedUpdates();

            if (ObjectEventManager.Instance.fixedUpdateCount % visibilityGridTicks == 0)
            {
                GameController.Instance.park.visibilityGrid.synchronize();
            }

            if (ObjectEventManager.Instance.fixedUpdateCount % pathfindingSchedulerTicks == 0)
            {
                GameController.Instance.park.pathfindingScheduler.wait();
                GameController.Instance.park.pathfindingScheduler.triggerJobs();
            }
        }
    }

    private class OfflinePlayer : AbstractNetworkClient.INetworkPlayer
    {
        public int getID() => 0;

        public bool isMaster() => true;
    }
}
