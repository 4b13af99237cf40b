using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Caldavo;
using Caldavo.Unsafe;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Runs the start as example/ does on a fresh folder that holds one savegame written by the game's save code.
    /// </summary>
    [Fact]
    public void StartListsTheSavegame()
    {
        using InstallFolder install = new InstallFolder("start");
        string savegame = writeSavegame(System.IO.Path.Combine(install.path, "Saves", "Savegames", "Start Park.park"));

        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            FirstScene.run(120);
            // The start's last steps, the loading scene's unload and the loading screen's fade, end in the next frames;
            // left pending, they would tear down the next test's world.
            StandIn.EngineLoop.Run(5);
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains(SavegameManager.Savegames.getFiles(), file => file.path == savegame && file.getName() == "Start Park");
        Assert.Contains("Title screen loaded.", output.ToString());
        Assert.Contains("Loading screen: Done!", output.ToString());
    }

    /// <summary>
    /// Runs the start with a song in the player's music folder, then sets a speaker in a park to play it, as its info
    /// window's song picker does through the game's command, and clears its song again.
    /// </summary>
    [Fact]
    public void SpeakerPlaysCustomSongLoadedByTheStart()
    {
        using InstallFolder install = new InstallFolder("music");
        // 40 frames of silence, MPEG-1 layer III at 128 kbit/s and 44.1 kHz, 417 bytes each.
        byte[] frame = new byte[417];
        frame[0] = 0xFF;
        frame[1] = 0xFB;
        frame[2] = 0x90;
        Directory.CreateDirectory(GameController.customMusicPath);
        File.WriteAllBytes(System.IO.Path.Combine(GameController.customMusicPath, "Song.mp3"), Enumerable.Repeat(frame, 40).SelectMany(bytes => bytes).ToArray());
        // Given first, so that the park's blank assets keep the jukebox the start loads.
        BlankAssets.give();
        Assert.True(FirstScene.run(120));
        StandIn.EngineLoop.Run(5);

        GameController controller = BlankAssets.newPark();
        Speaker speaker = new GameObject("Speaker").AddComponent<Speaker>();
        speaker.transform.position = new Vector3(4.5f, 0f, 4.5f);
        speaker.Initialize();
        Jukebox.IPlayableSong song = Assert.Single(ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSongs());
        CommandController.Instance.addCommand(new SpeakerChangeMusicReferenceNameCommand(speaker, song.getReferenceName()));
        StandIn.EngineLoop.Run(5);
        MInstance playing = Assert.Single(MManager.Pool.Active, instance => instance.Transform == speaker.transform);
        Assert.True(playing.IsPlaying);
        speaker.setMusic(null);
        Assert.False(playing.IsPlaying);

        UnityEngine.Object.DestroyImmediate(speaker.gameObject);
        BlankAssets.endPark();
    }

    /// <summary>
    /// A transition through the loading screen to the main scene, whose game controller registers itself as the scene
    /// loads (the test making the scenes' objects as the engine would): the new controller is kept once it ends.
    /// </summary>
    [Fact]
    public void SceneTransitionKeepsTheNewScenesGameController()
    {
        SoundAssetManager sounds = ScriptableSingleton<SoundAssetManager>.Instance;
        List<FieldInfo> mixerGroups = new List<FieldInfo>(typeof(SoundAssetManager).GetFields()).FindAll(field => field.FieldType == typeof(MMixerGroup) && field.GetValue(sounds) == null);
        mixerGroups.ForEach(field => field.SetValue(sounds, ScriptableObject.CreateInstance<MMixerGroup>()));
        string sceneBefore = SceneManager.GetActiveScene().name;
        GameController controller = null;
        UnityAction<Scene, LoadSceneMode> makeScene = (scene, mode) =>
        {
            if (scene.name == "transitionScreen")
            {
                GameObject screen = new GameObject("LoadingScreen", typeof(CanvasGroup)) { tag = "LoadingScreen" };
                LoadingScreen loadingScreen = screen.AddComponent<LoadingScreen>();
                loadingScreen.root = screen;
                loadingScreen.canvasGroup = screen.GetComponent<CanvasGroup>();
            }
            else if (scene.name == "main")
            {
                controller = BlankAssets.newPark();
            }
        };
        SceneManager.sceneLoaded += makeScene;
        try
        {
            LoadingScreen.transitionToScene("main");
            StandIn.EngineLoop.Run(20);

            Assert.Null(GameObject.FindGameObjectWithTag("LoadingScreen"));
            Assert.True(controller != null && GameController.Instance == controller);
            BlankAssets.endPark();
        }
        finally
        {
            SceneManager.sceneLoaded -= makeScene;
            mixerGroups.ForEach(field => field.SetValue(sounds, null));
            SceneManager.LoadScene(sceneBefore);
            StandIn.EngineLoop.Run(1);
        }
    }

    /// <summary>
    /// Saves a new empty park, the smallest the game makes without its assets, with the game's save code.
    /// </summary>
    internal static string writeSavegame(string path)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        // An inactive object keeps the controller's Awake, which loads the whole game, from running.
        GameObject controllerGO = new GameObject("GameController");
        controllerGO.SetActive(false);
        GameController controller = controllerGO.AddComponent<GameController>();
        GameController.Instance = controller;
        controller.lightRig = new GameObject("LightRig").AddComponent<LightRig>();
        controller.lightRig.keyLight = controller.lightRig.gameObject.AddComponent<Light>();
        GameObject camera = new GameObject("MainCamera", typeof(Camera));
        camera.tag = "MainCamera";

        GameObject parkPrefab = new GameObject("Park");
        Park prefabPark = parkPrefab.AddComponent<Park>();
        prefabPark.xSize = 16;
        prefabPark.ySize = 8;
        prefabPark.zSize = 16;
        BlankAssets.giveChunks(prefabPark);
        BlankAssets.give();
        // The scenario editor's new park as startNewPark makes it, short of enabling the mods, which needs the command
        // controller's prefab, an asset.
        controller.park = UnityEngine.Object.Instantiate(parkPrefab).GetComponent<Park>();
        controller.park.Initialize();
        controller.park.parkName = "Start Park";

        bool saved = false;
        controller.saveGame(path, false, false, SerializationContext.Context.Savegame, true, (_, success) => saved = success);
        Assert.True(saved);

        foreach (GameObject go in new[] { controller.park.gameObject, parkPrefab, camera, controller.lightRig.gameObject, controllerGO })
        {
            UnityEngine.Object.DestroyImmediate(go);
        }
        GameController.Instance = null;
        return path;
    }
}
