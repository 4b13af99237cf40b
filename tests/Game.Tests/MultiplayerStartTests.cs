using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Caldavo;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The start of a multiplayer game. One process holds one player's game (the game's controllers are singletons), so
// the host runs here through the game's own code and the other player is a raw client of the in-process relay.
public class MultiplayerStartTests
{
    private static readonly BindingFlags nonPublic = BindingFlags.Instance | BindingFlags.NonPublic;

    /// <summary>
    /// The host presses start in the room tab with a second player in the room: its savegame goes to the savegame
    /// server, and its own load runs through the loader to the park playing, the test making the objects of the scenes
    /// the loader loads as the engine would. The other player gets the start commands and downloads the same park.
    /// </summary>
    [Fact]
    public void TheRoomTabsStartGivesBothPlayersTheHostsPark() => playHostsPark(null);

    /// <summary>
    /// The other player then joins the running game (says hello, registers and says it is ready, as the game's client
    /// does), but the host can't save the park for it, its temp folder being gone (the save shows its error window):
    /// the player is kicked, so it stops waiting.
    /// </summary>
    [Fact]
    public void APlayerJoiningTheRunningGameIsKickedWhenItsSavegameFails() => playHostsPark((guest, atGuest) =>
    {
        string temp = Environment.GetEnvironmentVariable("TMPDIR");
        Environment.SetEnvironmentVariable("TMPDIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString()));
        UIAssetManager ui = UIAssetManager.Instance;
        Transform prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        ui.uiWindowsControllerGO = SceneryBuilderTests.blank<UIWindowsController>(prefabs);
        ui.errorUiWindowsControllerGO = SceneryBuilderTests.blank<ErrorUIWindowsController>(prefabs);
        ui.uiWindowFrameGO = SceneryBuilderTests.blank<UIWindowFrame>(prefabs, typeof(CanvasGroup));
        SceneryBuilderTests.blank<UIWindowTitlebar>(ui.uiWindowFrameGO.transform);
        ui.stacktraceErrorWindowGO = SceneryBuilderTests.blank<StacktraceErrorWindow>(prefabs);
        try
        {
            // The handshake the game's client makes with the host, each step answered before the next.
            Assembly game = typeof(GameController).Assembly;
            void send(string name, params object[] args) => guest.sendCommand((AbstractCommand)Activator.CreateInstance(game.GetType(name), args), guest.getMasterPlayer());
            AbstractCommand receive(string name)
            {
                for (int frame = 0; frame < 400 && !atGuest.Exists(command => command.GetType().Name == name); frame++)
                {
                    StandIn.EngineLoop.Run(1);
                    guest.update();
                    Thread.Sleep(5);
                }
                return atGuest.Find(command => command.GetType().Name == name);
            }
            send("HelloCommand", "guest");
            AbstractCommand welcome = receive("WelcomeCommand");
            send("RegisterPlayerCommand", RuntimePlatform.LinuxPlayer, "Guest", "guest", welcome.GetType().GetField("playerID").GetValue(welcome));
            receive("ConfirmRegisterPlayerCommand");
            send("ReadyCommand");
            Assert.NotNull(receive("KickCommand"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TMPDIR", temp);
            ui.uiWindowsControllerGO = null;
            ui.errorUiWindowsControllerGO = null;
            ui.uiWindowFrameGO = null;
            ui.stacktraceErrorWindowGO = null;
        }
    });

    private static void playHostsPark(Action<PhotonNetworkClient, List<AbstractCommand>> then)
    {
        using InstallFolder install = new InstallFolder("multiplayer-start");
        string path = StartTests.writeSavegame(System.IO.Path.Combine(GameController.savegamesPath, "Start Park.park"));
        SavegameFile savegame = SavegameManager.Savegames.registerFile(path, AbstractGameContent.ContentSource.USER_CREATED);
        BlankAssets.give();
        SoundAssetManager sounds = ScriptableSingleton<SoundAssetManager>.Instance;
        List<FieldInfo> mixerGroups = new List<FieldInfo>(typeof(SoundAssetManager).GetFields()).FindAll(field => field.FieldType == typeof(MMixerGroup) && field.GetValue(sounds) == null);
        mixerGroups.ForEach(field => field.SetValue(sounds, ScriptableObject.CreateInstance<MMixerGroup>()));
        TranslationFileManager languages = ScriptableSingleton<TranslationFileManager>.Instance;
        languages.registerTranslationFile("English", Settings.Instance.localeIsoCode, null, null, null, "");
        string sceneBefore = SceneManager.GetActiveScene().name;
        SceneManager.sceneLoaded += makeScene;

        // As the lobby window starts multiplayer, the player's nickname typed in; the other player is a plain client.
        string nickname = Settings.Instance.multiplayerNickname;
        Settings.Instance.multiplayerNickname = "Host";
        typeof(CommandController).GetMethod("prepareDefaultMultiplayer", nonPublic).Invoke(CommandController.Instance, null);
        MultiplayerController multiplayer = CommandController.Instance.multiplayerController;
        AbstractNetworkClient host = multiplayer.networkClient;
        PhotonNetworkClient guest = new PhotonNetworkClient(new CommandSerializerProtoBuf());
        try
        {
            List<AbstractCommand> atGuest = new List<AbstractCommand>();
            guest.onImmediateCommandReceived += atGuest.Add;
            guest.onOrderedCommandReceived += atGuest.Add;
            guest.onConnectionCommandReceived += atGuest.Add;
            Assert.True(guest.initializeConnection());
            Assert.True(MultiplayerTests.pump(() => host.bestRegion != null && guest.bestRegion != null, host, guest));
            Assert.True(host.connectToRegion(host.bestRegion) && guest.connectToRegion(guest.bestRegion));
            Assert.True(MultiplayerTests.pump(() => host.getCurrentRegion() != null && guest.getCurrentRegion() != null, host, guest));
            string roomName = "Park " + Guid.NewGuid();
            Assert.True(host.createRoom(roomName, "", 4, out _));
            // The host in its room before the other player joins, as the lobby has it.
            Assert.True(MultiplayerTests.pump(() => host.getCurrentRoom() != null && guest.getRooms().Any(room => room.getName() == roomName), host, guest));
            guest.joinRoom(guest.getRooms().First(room => room.getName() == roomName));
            Assert.True(MultiplayerTests.pump(() => host.getPlayers().Count == 2, host, guest));

            // The room tab as the create tab leaves it for the host; its start button calls onStart.
            GameObject tabGO = new GameObject("MultiplayerRoomTab");
            tabGO.SetActive(false);
            MultiplayerRoomTab tab = tabGO.AddComponent<MultiplayerRoomTab>();
            typeof(MultiplayerRoomTab).GetField("startButton", nonPublic).SetValue(tab, tabGO.AddComponent<Button>());
            typeof(MultiplayerRoomTab).GetField("spinner", nonPublic).SetValue(tab, new GameObject("Spinner"));
            ParkSettings settings = new ParkSettings();
            settings.copyFrom(savegame.savegameHeader.parkSettings);
            tab.setIsHost(savegame, settings);
            tab.onStart();
            for (int frame = 0; frame < 600 && !(GameController.Instance != null && GameController.Instance.isPlayingPark); frame++)
            {
                StandIn.EngineLoop.Run(1);
            }
            // The loader's last frames, the loading screen fading out, and the park's first ticks.
            StandIn.EngineLoop.Run(10);

            GameController controller = GameController.Instance;
            Assert.True(controller != null && controller.isPlayingPark);
            Assert.Equal("Start Park", controller.park.parkName);
            Assert.True(multiplayer.gameRunning && multiplayer.logicTickCount > 0);
            Assert.Null(GameObject.FindGameObjectWithTag("LoadingScreen"));

            // The commands are the game's own (internal) types, told here by name.
            string[] start = { "LobbyPreparingToStartCommand", "LoadNewGameCommand", "StartCommand" };
            Assert.True(MultiplayerTests.pump(() => atGuest.Exists(command => command.GetType().Name == start[2]), guest));
            List<AbstractCommand> starting = atGuest.FindAll(command => start.Contains(command.GetType().Name));
            Assert.Equal(start, starting.Select(command => command.GetType().Name));
            // The request the room tab's download makes.
            string savegameUrl = (string)starting[1].GetType().GetField("savegameUrl", nonPublic).GetValue(starting[1]);
            using UnityWebRequest download = UnityWebRequest.Get(savegameUrl);
            download.SendWebRequest();
            StandIn.EngineLoop.Run(1);
            Assert.True(download.isDone && !download.isNetworkError && !download.isHttpError);
            Assert.Equal(File.ReadAllBytes(path), download.downloadHandler.data);
            using SavegameDeserializer downloaded = SavegameHeader.tryDeserialize(download.downloadHandler.data);
            Assert.Equal(controller.park.parkName, ((SavegameHeader)downloaded.serializationContext.header).name);
            then?.Invoke(guest, atGuest);
        }
        finally
        {
            SceneManager.sceneLoaded -= makeScene;
            if (GameController.Instance != null && GameController.Instance.park != null)
            {
                // Leaving the park as the game's menu does, before the park goes.
                GameController.Instance.quitGame();
                BlankAssets.endPark();
            }
            GameController.Instance = null;
            FieldInfo serviceThread = typeof(PhotonNetworkClient).GetField("serviceThread", nonPublic);
            multiplayer.Kill();
            guest.disconnect();
            MultiplayerTests.pump(() => serviceThread.GetValue(host) == null && serviceThread.GetValue(guest) == null, host, guest);
            // Back to the scene of before: what the test's scenes made goes with it.
            SceneManager.LoadScene(sceneBefore);
            StandIn.EngineLoop.Run(1);
            UnityEngine.Object.DestroyImmediate(Loader.Instance.gameObject);
            mixerGroups.ForEach(field => field.SetValue(sounds, null));
            ScriptableSingleton<UIAssetManager>.Instance.multiplayerCursorGO = null;
            UIWorldOverlayController.Instance = null;
            UnityEngine.Object.DestroyImmediate(languages);
            Settings.Instance.multiplayerNickname = nickname;
        }
    }

    /// <summary>
    /// Does the engine's part for the scenes the loader loads, which are not written: the loading screen with what the
    /// loader reads of it, and the main scene's camera and game controller (disabled, so its Update, which reads the
    /// player's input, stays off; its Awake stops where the game's assets are missing).
    /// </summary>
    private static void makeScene(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "loadingScreen")
        {
            GameObject screen = new GameObject("LoadingScreen", typeof(CanvasGroup), typeof(Slider)) { tag = "LoadingScreen" };
            screen.SetActive(false);
            LoadingScreenAnimationController animation = screen.AddComponent<LoadingScreenAnimationController>();
            animation.root = screen;
            animation.canvasGroup = screen.GetComponent<CanvasGroup>();
            new GameObject("Status", typeof(TextMeshProUGUI)).transform.SetParent(screen.transform);
            screen.SetActive(true);
        }
        else if (scene.name == "main")
        {
            new GameObject("MainCamera", typeof(Camera)).tag = "MainCamera";
            // The overlay the players' cursors go on, and the cursor prefab (a UI asset; its Awake needs the overlay).
            new GameObject("UIWorldOverlay", typeof(RectTransform), typeof(UIWorldOverlayController));
            GameObject cursor = new GameObject("MultiplayerCursor", typeof(RectTransform), typeof(CanvasGroup), typeof(RawImage));
            cursor.SetActive(false);
            MultiplayerCursor cursorPrefab = cursor.AddComponent<MultiplayerCursor>();
            typeof(MultiplayerCursor).GetField("canvasGroup", nonPublic).SetValue(cursorPrefab, cursor.GetComponent<CanvasGroup>());
            typeof(MultiplayerCursor).GetField("cursor", nonPublic).SetValue(cursorPrefab, cursor.GetComponent<RawImage>());
            GameObject name = new GameObject("Name", typeof(TextMeshProUGUI));
            name.transform.SetParent(cursor.transform);
            typeof(MultiplayerCursor).GetField("nameText", nonPublic).SetValue(cursorPrefab, name.GetComponent<TextMeshProUGUI>());
            cursor.SetActive(true);
            ScriptableSingleton<UIAssetManager>.Instance.multiplayerCursorGO = cursorPrefab;
            GameObject controllerGO = new GameObject("GameController");
            controllerGO.SetActive(false);
            GameController controller = controllerGO.AddComponent<GameController>();
            Park park = new GameObject("Park").AddComponent<Park>();
            BlankAssets.giveChunks(park);
            controller.parkGO = park.gameObject;
            // The light the savegame's screenshot renders with.
            controller.lightRig = new GameObject("LightRig").AddComponent<LightRig>();
            controller.lightRig.keyLight = controller.lightRig.gameObject.AddComponent<Light>();
            controller.enabled = false;
            controllerGO.SetActive(true);
        }
    }
}
