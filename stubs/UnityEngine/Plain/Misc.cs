// Stand-in for the engine's culling groups, timelines, visual effects, video, analytics, profiler and asset
// bundles: they keep what they are given; nothing is seen, played, sent or loaded.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CullingGroupEvent
    {
        public int index { get; internal set; }
        public bool isVisible { get; internal set; }
        public int currentDistance { get; internal set; }
    }

    // Nothing is rendered, so no sphere is ever visible and no state change is reported.
    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        BoundingSphere[] spheres = new BoundingSphere[0];
        int count;

        public StateChanged onStateChanged { get; set; }
        public Camera targetCamera { get; set; }

        public void SetBoundingSpheres(BoundingSphere[] array) => spheres = array;
        public void SetBoundingSphereCount(int count) => this.count = count;
        public void EraseSwapBack(int index)
        {
            if (count > 0) spheres[index] = spheres[count - 1];
            count--;
        }
        public void SetBoundingDistances(float[] distances) { }
        public void SetDistanceReferencePoint(Transform transform) { }
        public bool IsVisible(int index) => false;
        /// <summary>
        /// Disposing here only drops the callback; in Unity Dispose also releases the group itself.
        /// </summary>
        public void Dispose() => onStateChanged = null;
    }

    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) => null;
        public T LoadAsset<T>(string name) where T : Object => null;
        public Object[] LoadAllAssets() => new Object[0];
        public T[] LoadAllAssets<T>() where T : Object => new T[0];
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing, Delayed }

    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0.0;
    }

    // Time runs from Play with the frame clock while an asset is set, until its duration.
    public class PlayableDirector : Behaviour
    {
        double startTime, pausedTime;
        bool playing;

        public PlayableAsset playableAsset { get; set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0.0;
        public PlayState state
        {
            get
            {
                if (playing && time >= duration) playing = false;
                return playing ? PlayState.Playing : PlayState.Paused;
            }
        }
        public double time
        {
            get => playing ? Math.Min(Time.time - startTime, duration) : pausedTime;
            set { pausedTime = value; startTime = Time.time - value; }
        }

        public void Play()
        {
            if (playableAsset == null) return;
            startTime = Time.time - pausedTime;
            playing = true;
        }
        /// <summary>
        /// Evaluate and RebuildGraph do nothing here, whereas in Unity Evaluate applies the
        /// playable graph at the current time and RebuildGraph rebuilds that graph from the asset.
        /// </summary>
        public void Evaluate() { }
        public void RebuildGraph() { }
    }
}

namespace UnityEngine.Timeline
{
    public class TrackAsset : Playables.PlayableAsset
    {
        public bool muted { get; set; }
    }

    public class TimelineAsset : Playables.PlayableAsset
    {
        public List<TrackAsset> tracks { get; set; } = new List<TrackAsset>();
        public double fixedDuration { get; set; }
        /// <summary>
        /// This stub always uses fixedDuration. In Unity that value applies only when durationMode
        /// is FixedLength; otherwise the duration comes from the clips on the tracks.
        /// </summary>
        public override double duration => fixedDuration;
        public TrackAsset GetOutputTrack(int index) => tracks[index];
    }
}

namespace UnityEngine.VFX
{

    public class VisualEffect : Behaviour
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public void Stop() { }
        public void SetFloat(string name, float f) => values[Shader.PropertyToID(name)] = f;
        public void SetFloat(int id, float f) => values[id] = f;
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
    }

    // Preparing succeeds at once; no frame is decoded, so the texture stays empty.
    public class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public Texture texture => null;
        public void Prepare() => isPrepared = clip != null;
        public void Play() { Prepare(); isPlaying = isPrepared; }
        public void Stop() { isPlaying = false; isPrepared = false; }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    // There is no analytics service: events are dropped.
    public static class AnalyticsEvent
    {
        public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData = null) => AnalyticsResult.AnalyticsDisabled;
    }

    public static class Analytics
    {
        public static bool enabled { get; set; }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static bool enableBinaryLog { get; set; }
        public static string logFile { get; set; }
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
        public static void BeginThreadProfiling(string threadGroupName, string threadName) { }
        public static void EndThreadProfiling() { }
    }
}
