// The start: does the engine's part for the game's first scene, which is not written. It makes the scene's GameLoader
// object with the blank objects that its fields point at, then runs the engine stand-in's frames (60 a second, kept
// to wall time) until the loader has finished, which destroys its own object, or the game quits. GameLoader reads
// -savedatafolder=DIR from the process's command line itself.
using System;
using System.IO;
using Caldavo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class FirstScene
{
    public static int Main(string[] args)
    {
        return run(600) ? 0 : 1;
    }

    /// <summary>
    /// Makes the first scene's objects and runs at most maxFrames frames; true if the loader finished.
    /// </summary>
    public static bool run(int maxFrames)
    {
        makeInstallFolders();

        GameObject screen = new GameObject("LoadingScreen", typeof(RectTransform));
        screen.SetActive(false);
        LoadingScreenAnimator animator = screen.AddComponent<LoadingScreenAnimator>();
        animator.raptorImageTransform = child<RectTransform>(screen, "Raptor");
        animator.wavesImage = child<Image>(screen, "Waves");
        animator.textAnimatedImage = child<Image>(screen, "Text");
        animator.textWaveEffectImage = child<Image>(screen, "TextWave");
        animator.loadingStatusCanvasGroup = screen.AddComponent<CanvasGroup>();
        animator.loadingStatusText = child<TextMeshProUGUI>(screen, "Status");
        screen.SetActive(true);

        GameObject loaderObject = new GameObject("GameLoader");
        loaderObject.SetActive(false);
        GameLoader loader = loaderObject.AddComponent<GameLoader>();
        loader.loadingScreenAnimator = animator;
        loader.loadingScreenCamera = new GameObject("LoadingScreenCamera").AddComponent<Camera>();
        loader.eventSystemObject = new GameObject("EventSystem", typeof(EventSystem));
        loader.Config = ScriptableObject.CreateInstance<MConfig>();
        UnityEngine.Object.DontDestroyOnLoad(new GameObject("Quit", typeof(QuitListener)));
        // The game's assets are not written: blank placeholders stand for the art that the loader warms up and plays,
        // and for the ride-music mixer group that the jukebox's songs and the sound settings share.
        ScriptableSingleton<AssetManager>.Instance.shaderVariants = new ShaderVariantCollection();
        ScriptableSingleton<AssetManager>.Instance.shaderVariantsExceptMacOS = new ShaderVariantCollection();
        Jukebox jukebox = ScriptableObject.CreateInstance<Jukebox>();
        jukebox.rideMusicMixerGroup = ScriptableSingleton<SoundAssetManager>.Instance.rideMusicMixerGroup = ScriptableObject.CreateInstance<MMixerGroup>();
        ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox = jukebox;
        loaderObject.SetActive(true);

        // The loading screen's status line, printed whenever it changes, stands for the screen the engine would draw.
        string shown = "";
        for (int frame = 0; frame < maxFrames && loader != null && !QuitListener.quit; frame++)
        {
            StandIn.EngineLoop.Run(1, 1f / 60f, true);
            if (animator != null && animator.getLoadingStatusText() != shown)
            {
                shown = animator.getLoadingStatusText();
                Console.WriteLine("Loading screen: " + shown);
            }
        }

        return loader == null;
    }

    /// <summary>
    /// The install's folders of built-in savegames, scenarios, campaign and blueprints: there, and empty.
    /// </summary>
    public static void makeInstallFolders()
    {
        foreach (string folder in new[] { GameController.builtInSavegamesPath, GameController.builtInScenariosPath,
                     GameController.builtInCampaignPath, GameController.builtInBlueprintsPath })
        {
            Directory.CreateDirectory(folder);
        }
    }

    private static T child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// The stand-in calls OnApplicationQuit on every behaviour when the game quits; this one tells the frame loop.
    /// </summary>
    private class QuitListener : MonoBehaviour
    {
        public static bool quit;

        private void OnApplicationQuit()
        {
            quit = true;
        }
    }
}
