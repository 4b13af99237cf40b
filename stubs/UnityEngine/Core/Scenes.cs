// Stand-in for the engine's scene management: no scene files exist, so a loaded scene starts empty. Loading with
// LoadSceneMode.Single destroys every object but those kept by DontDestroyOnLoad; unloading destroys the scene's objects.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Keeps scenes as a list of name-and-handle records, starting with a fixed DontDestroyOnLoad
    /// entry and a scene named start. Each load or unload runs its work later, inside an
    /// AsyncOperation.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handleValue;
        public int handle => handleValue;
        SceneManager.Info Info => SceneManager.Find(handleValue);
        public string name => Info?.name;
        public bool IsValid() => Info != null;
        public bool isLoaded => Info?.loaded ?? false;
        public GameObject[] GetRootGameObjects()
        {
            int h = handleValue;
            return GameObject.all.FindAll(g => g.transform.parent is null && g.sceneHandle == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
        public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
        public override bool Equals(object other) => other is Scene s && s.handleValue == handleValue;
        public override int GetHashCode() => handleValue;
    }

    public static class SceneUtility
    {
        /// <summary>Scenes have no build list here: a scene counts as built once it has been loaded or named.</summary>
        public static int GetBuildIndexByScenePath(string scenePath) => SceneManager.buildNames.IndexOf(System.IO.Path.GetFileNameWithoutExtension(scenePath));
    }

    public static class SceneManager
    {
        internal sealed class Info { public string name; public int buildIndex, handle; public bool loaded = true; }

        internal const int DontDestroyHandle = 1;
        static readonly List<Info> scenes = new List<Info> { new Info { name = "DontDestroyOnLoad", buildIndex = -1, handle = DontDestroyHandle } };
        internal static readonly List<string> buildNames = new List<string> { "start" };
        static int active = Add("start").handle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static Info Find(int handle) => scenes.Find(s => s.handle == handle);
        internal static Scene ByHandle(int handle) => new Scene { handleValue = handle };

        static Info Add(string name)
        {
            if (!buildNames.Contains(name)) buildNames.Add(name);
            var info = new Info { name = name, buildIndex = buildNames.IndexOf(name), handle = scenes.Count == 0 ? 2 : scenes[scenes.Count - 1].handle + 1 };
            scenes.Add(info);
            return info;
        }

        public static Scene GetActiveScene() => ByHandle(active);
        public static bool SetActiveScene(Scene scene)
        {
            // This stub only checks validity, unlike Unity, which also returns false for a scene
            // that is not yet loaded.
            if (!scene.IsValid()) return false;
            active = scene.handle;
            return true;
        }
        public static Scene GetSceneByName(string name) => ByHandle(scenes.FindLast(s => s.name == name && s.handle != DontDestroyHandle)?.handle ?? 0);

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent is null && scene.IsValid()) go.sceneHandle = scene.handle;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);
        /// <summary>
        /// An index outside the name list makes a new empty scene named after the index, where
        /// Unity logs an error and loads nothing.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) =>
            LoadSceneAsync(sceneBuildIndex >= 0 && sceneBuildIndex < buildNames.Count ? buildNames[sceneBuildIndex] : "scene" + sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Info info = Add(sceneName);
            info.loaded = false;
            return new AsyncOperation(() =>
            {
                if (mode == LoadSceneMode.Single)
                    foreach (Info s in scenes.ToArray())
                        if (s != info && s.handle != DontDestroyHandle) Unload(s);
                info.loaded = true;
                if (mode == LoadSceneMode.Single) active = info.handle;
                sceneLoaded?.Invoke(ByHandle(info.handle), mode);
            });
        }

        static void Unload(Info s)
        {
            foreach (GameObject g in ByHandle(s.handle).GetRootGameObjects()) Object.DestroyNow(g);
            scenes.Remove(s);
            if (active == s.handle) active = scenes.Find(x => x.handle != DontDestroyHandle)?.handle ?? 0;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) => new AsyncOperation(() => { Info s = Find(scene.handle); if (s != null) Unload(s); });
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) =>
            UnloadSceneAsync(ByHandle(scenes.Find(s => s.buildIndex == sceneBuildIndex && s.handle != DontDestroyHandle)?.handle ?? 0));
    }
}
