// Stand-in for the engine's frame loop, Time, coroutines and yield instructions, and AsyncOperation.
//
// Use from a start program or a test:
//   StandIn.EngineLoop.BaseFolder = "/some/dir";   // optional: Application's data/persistent/cache paths and PlayerPrefs live here
//   var go = new GameObject("x"); go.AddComponent<Foo>();   // Awake and OnEnable run at once
//   int frames = StandIn.EngineLoop.Run(600);        // runs up to 600 frames, fewer if Application.Quit() is called
// Each frame: Time advances by frameSeconds (simulated; realtimeSinceStartup is the wall clock), what was pressed
// or moved through StandIn.Devices since shows in Input, async operations finish, Start runs for new behaviours,
// FixedUpdate as fixed steps fall due, Update, coroutines, LateUpdate, end-of-frame coroutines, then pending Destroy
// calls take effect. Pass paced: true to sleep so frames keep wall time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(UnityEngine.Object obj, float due)> pendingDestroys = new List<(UnityEngine.Object, float)>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        internal static bool quitRequested;
        internal static int mainThread = Environment.CurrentManagedThreadId;

        /// <summary>Folder under which Application's paths and PlayerPrefs are kept; set it before the first use.</summary>
        public static string BaseFolder { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "engine-standin");

        internal static void Register(MonoBehaviour m)
        {
            if (m.registered) return;
            m.registered = true;
            behaviours.Add(m);
        }

        /// <summary>Runs frames until maxFrames have run or Application.Quit is called; returns the number of frames run.</summary>
        public static int Run(int maxFrames, float frameSeconds = 1f / 60f, bool paced = false)
        {
            int n = 0;
            mainThread = Environment.CurrentManagedThreadId;
            var clock = Stopwatch.StartNew();
            while (n < maxFrames && !quitRequested)
            {
                Frame(frameSeconds);
                n++;
                if (paced)
                {
                    int wait = (int)(n * frameSeconds * 1000f - clock.ElapsedMilliseconds);
                    if (wait > 0) System.Threading.Thread.Sleep(wait);
                }
            }
            if (quitRequested)
            {
                foreach (MonoBehaviour m in Alive()) MonoBehaviour.Call(m, "OnApplicationQuit");
                quitRequested = false;
            }
            return n;
        }

        static List<MonoBehaviour> Alive()
        {
            behaviours.RemoveAll(m => m.destroyed);
            return new List<MonoBehaviour>(behaviours);
        }

        static void Each(List<MonoBehaviour> list, string method)
        {
            foreach (MonoBehaviour m in list)
                if (!m.destroyed && m.started && m.isActiveAndEnabled) MonoBehaviour.Call(m, method);
        }

        static void Frame(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.deltaTime = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            Time.time += Time.deltaTime;
            // smoothDeltaTime is just this frame's deltaTime here, with no smoothing; Unity's
            // value is smoothed over recent frames.
            Time.smoothDeltaTime = Time.deltaTime;
            Input.NextFrame();

            foreach (AsyncOperation op in operations.ToArray()) op.Tick();

            List<MonoBehaviour> list = Alive();
            foreach (MonoBehaviour m in list)
                if (!m.destroyed && !m.started && m.isActiveAndEnabled) m.RunStart();

            float frameDelta = Time.deltaTime;
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time && Time.fixedDeltaTime > 0f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                // Inside FixedUpdate only deltaTime switches to the fixed step here, and Time.time
                // keeps the frame's value; in Unity, Time.time read from FixedUpdate returns
                // fixedTime.
                Time.deltaTime = Time.fixedDeltaTime;
                Each(list, "FixedUpdate");
            }
            Time.deltaTime = frameDelta;

            Each(list, "Update");
            StepCoroutines(false);
            Each(list, "LateUpdate");
            StepCoroutines(true);

            foreach (var d in pendingDestroys.ToArray())
                if (d.due <= Time.time)
                {
                    pendingDestroys.Remove(d);
                    UnityEngine.Object.DestroyNow(d.obj);
                }
            coroutines.RemoveAll(c => c.done);
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner.destroyed) c.Stop();
                else if (c.Ready(endOfFrame)) c.Step();
            }
        }
    }
}

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// captureFramerate is stored, but the loop never reads it, so frames always advance by
        /// Run's frameSeconds; in Unity a positive value fixes the time step at one over that rate.
        /// </summary>
        public static int captureFramerate { get; set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Ready has no case for this instruction, so a coroutine that yields it resumes in the next
    /// frame's coroutine pass after Update, not after the next FixedUpdate as in Unity.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float end = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (end < 0f) end = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < end) return true;
                end = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string invokeName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly IEnumerator rootRoutine;
        object wait;
        float resumeAt;
        int stepFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string invokeName)
        {
            this.owner = owner;
            this.invokeName = invokeName;
            rootRoutine = routine;
            if (routine == null) { done = true; return; }
            stack.Push(routine);
            StandIn.EngineLoop.coroutines.Add(this);
            Step();
        }

        internal bool Runs(IEnumerator routine) => stack.Contains(routine);

        internal string MethodName
        {
            get
            {
                string n = rootRoutine?.GetType().Name ?? "";
                int a = n.IndexOf('<'), b = n.IndexOf('>');
                return a >= 0 && b > a ? n.Substring(a + 1, b - a - 1) : n;
            }
        }

        internal void Stop() { done = true; stack.Clear(); }

        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || stepFrame == Time.frameCount) return false;
            switch (wait)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case Coroutine co: return co.done;
                default: return true;
            }
        }

        internal void Step()
        {
            stepFrame = Time.frameCount;
            while (!done)
            {
                if (stack.Count == 0)
                {
                    done = true;
                    foreach (Coroutine c in StandIn.EngineLoop.coroutines.ToArray())
                        if (c.wait == this && !c.done && c.stepFrame != Time.frameCount) c.Step();
                    return;
                }
                IEnumerator e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator nested && y is not CustomYieldInstruction) { stack.Push(nested); continue; }
                wait = y;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    public partial class MonoBehaviour
    {
        public Coroutine StartCoroutine(string methodName, object value)
        {
            for (Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == methodName && m.GetParameters().Length == 1)
                        return StartCoroutine((IEnumerator)m.Invoke(this, new[] { value }));
            return StartCoroutine(methodName);
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        readonly Action work;
        readonly int readyFrame;
        Action<AsyncOperation> handlers;

        public AsyncOperation() : this(null) { }
        internal AsyncOperation(Action work)
        {
            this.work = work;
            readyFrame = Time.frameCount + 1;
            StandIn.EngineLoop.operations.Add(this);
        }

        public bool isDone { get; private set; }
        /// <summary>
        /// While pending, progress reads 0 when activation is allowed and 0.9 when it is held;
        /// Unity reports loading progress rising toward 0.9.
        /// </summary>
        public float progress => isDone ? 1f : allowSceneActivation ? 0f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else handlers += value; }
            remove { handlers -= value; }
        }

        internal void Tick()
        {
            // Every operation here waits while allowSceneActivation is false, not only a scene
            // load as in Unity; otherwise it completes on the first frame after it was created.
            if (isDone || Time.frameCount < readyFrame || !allowSceneActivation) return;
            StandIn.EngineLoop.operations.Remove(this);
            try { work?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            isDone = true;
            handlers?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
