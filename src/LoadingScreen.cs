/*
 * Fades a full-screen canvas and the audio mixer groups during scene changes. animateIn raises the
 * canvas alpha and background music while lowering the other groups, and Kill stops running fades,
 * fades the canvas out and destroys its root. The static transitionToScene creates a
 * TransitionLoader that loads an additive "transitionScreen" scene and finds its loading screen by
 * tag. That screen fades in, destroys any earlier screen, loads the target scene and fades out. A
 * static flag drops further requests until Kill resets it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{

    public Canvas canvas;
    
    public CanvasGroup canvasGroup;

    public GameObject root;

    public float fadeInDuration;
    
    public float fadeOutDuration;

    private static bool isTransitioning=false;

    protected virtual void Start()
    {
        CanvasGroup cg = canvasGroup;
        // The screen starts invisible but already catches input, and its root outlives scene
        // loads.
        cg.alpha = 0;
        cg.interactable = true;
        cg.blocksRaycasts = true;

        DontDestroyOnLoad(root);
    }

    public void Kill()
    {
        StopAllCoroutines();
        StartCoroutine(animateKill());
        // The flag is cleared as the fade-out starts, so a new transition is accepted before this
        // screen is gone.
        isTransitioning = false;
    }
    
    protected void setAudioVolumes(float value)
    {
        ScriptableSingleton<SoundAssetManager>.Instance.rideMusicMixerGroup.RuntimeVolume = value;
        ScriptableSingleton<SoundAssetManager>.Instance.voicesMixerGroup.RuntimeVolume = value;
        ScriptableSingleton<SoundAssetManager>.Instance.worldSoundEffectsMixerGroup.RuntimeVolume = value;
        ScriptableSingleton<SoundAssetManager>.Instance.ambianceMixerGroup.RuntimeVolume = value;
        ScriptableSingleton<SoundAssetManager>.Instance.uiSoundsMixerGroup.RuntimeVolume = value;
    }

    private IEnumerator animateKill()
    {
        // Untagged so tag lookups stop finding this screen while it fades out.
        root.tag = "Untagged";
        CanvasGroup cg = canvasGroup;
        cg.interactable = false;
        cg.blocksRaycasts = false;

        float t = 0;
        while (t < 1f)
        {
            // Unscaled time lets the fade run even when the game's time scale is 0.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime / fadeOutDuration);
            cg.alpha = Mathf.Lerp(1f, 0f, t);
            yield return null;
        }
        
        // Only the UI sound group is set back to full volume here.
        ScriptableSingleton<SoundAssetManager>.Instance.uiSoundsMixerGroup.RuntimeVolume = 1;
        Destroy(root);
    }

    public virtual IEnumerator animateIn()
    {
        float t = 0;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime / fadeInDuration);
            canvasGroup.alpha = t;

            // Max and Min mean a group is never pushed past its current level. At t = 0.5 music is
            // at least 0.5 and the other groups at most 0.5, and a group already at 0.3 stays
            // there until inverseT drops below it.
            ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusicMixerGroup.RuntimeVolume = Mathf.Max(ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusicMixerGroup.RuntimeVolume, t);

            var inverseT = 1 - t;
            ScriptableSingleton<SoundAssetManager>.Instance.rideMusicMixerGroup.RuntimeVolume = Mathf.Min(ScriptableSingleton<SoundAssetManager>.Instance.rideMusicMixerGroup.RuntimeVolume, inverseT);
            ScriptableSingleton<SoundAssetManager>.Instance.voicesMixerGroup.RuntimeVolume = Mathf.Min(ScriptableSingleton<SoundAssetManager>.Instance.voicesMixerGroup.RuntimeVolume, inverseT);
            ScriptableSingleton<SoundAssetManager>.Instance.worldSoundEffectsMixerGroup.RuntimeVolume = Mathf.Min(ScriptableSingleton<SoundAssetManager>.Instance.worldSoundEffectsMixerGroup.RuntimeVolume, inverseT);
            ScriptableSingleton<SoundAssetManager>.Instance.ambianceMixerGroup.RuntimeVolume = Mathf.Min(ScriptableSingleton<SoundAssetManager>.Instance.ambianceMixerGroup.RuntimeVolume, inverseT);
            ScriptableSingleton<SoundAssetManager>.Instance.uiSoundsMixerGroup.RuntimeVolume = Mathf.Min(ScriptableSingleton<SoundAssetManager>.Instance.uiSoundsMixerGroup.RuntimeVolume, inverseT);

            yield return null;
        }
    }
    
    public static void transitionToScene(string sceneName) {
        // Requests made while a transition runs are ignored.
        if (isTransitioning)
            return;

        isTransitioning = true;
        
        var transitionLoaderGO = new GameObject("TransitionLoader");        
        var transitionLoader = transitionLoaderGO.AddComponent<TransitionLoader>();
        transitionLoader.transitionToScene(sceneName);
    }
    
    /// <summary>
    /// Runs on the screen found in the transition scene, carrying the earlier screen so it can be
    /// removed once this one covers the view.
    /// </summary>
    public void transitionToScene2(string sceneName, LoadingScreen previousLoadingScreen) {
        StartCoroutine(animateTransitionToScene(sceneName, previousLoadingScreen));
    }

    private IEnumerator animateTransitionToScene(string sceneName, LoadingScreen previousLoadingScreen) {
        // Unity runs the nested enumerator to completion, so the previous screen is destroyed only
        // after this one is fully opaque.
        yield return animateIn();
        yield return null;

        if (previousLoadingScreen != null)
            Destroy(previousLoadingScreen.root);

        ObjectEventManager.cleanup();
        yield return SceneManager.LoadSceneAsync(sceneName);
        // ObjectEventManager.cleanup runs before the single-mode load replaces every scene except
        // objects kept across loads.
        yield return null; yield return null; yield return null; yield return null; // It seems that some of the events are delayed.
        // A reference left to the old scene's destroyed game controller (which compares equal to null) is dropped;
        // a controller the new scene has registered by now is kept.
        if (GameController.Instance == null)
            GameController.Instance = null;
        Kill();
    }

    private class TransitionLoader : MonoBehaviour
    {
        public void transitionToScene(string sceneName) {
            StartCoroutine(animateTransitionToScene(sceneName));
        }

        private IEnumerator animateTransitionToScene(string sceneName) {
            LoadingScreen previousLoadingScreen = null;
            var previousLoadingScreenGO = GameObject.FindGameObjectWithTag("LoadingScreen");
            if (previousLoadingScreenGO != null)
            {
                previousLoadingScreen = previousLoadingScreenGO.GetComponentInChildren<LoadingScreen>();
            }

            var loadSceneAsyncOperation = SceneManager.LoadSceneAsync("transitionScreen", LoadSceneMode.Additive);
            yield return loadSceneAsyncOperation;

            if (previousLoadingScreen != null)
            {
                // The old canvas drops one sorting step so the new one can draw above it, and
                // untagging it means the lookup below finds only the new screen.
                previousLoadingScreen.canvas.sortingOrder--;
                previousLoadingScreen.root.tag = "Untagged";
            }

            // Relies on the transition scene containing an object tagged "LoadingScreen" with a
            // LoadingScreen beneath it.
            var loadingScreen = GameObject.FindGameObjectWithTag("LoadingScreen").GetComponentInChildren<LoadingScreen>();
            loadingScreen.transitionToScene2(sceneName, previousLoadingScreen);
        }
    }
}
