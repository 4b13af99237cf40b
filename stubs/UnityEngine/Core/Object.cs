// Stand-in for the engine's object model: Object (identity, destroyed-equals-null, Destroy, Instantiate, find),
// Component, Behaviour, MonoBehaviour (lifecycle methods found by name, coroutines, Invoke), GameObject
// (components, activation, tags, scenes) and ScriptableObject. The frame loop is StandIn.EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Models object identity and lifetime. Each object takes an id from a shared counter, and a
    /// destroyed flag makes it compare equal to null. Destruction is either queued on EngineLoop or
    /// done at once through DestroyNow, which tears down components and child objects before
    /// setting the flag. MonoBehaviour lifecycle calls go through a cached lookup of parameterless
    /// methods by name. SetActive passes activation changes down the transform tree to each
    /// MonoBehaviour.
    /// </summary>
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public partial class Object
    {
        static int lastId;
        int id = Interlocked.Increment(ref lastId);
        string objectName = "";
        internal bool destroyed;

        public HideFlags hideFlags { get; set; }

        public string name
        {
            get => this is Component c && c.gameObject is not null ? c.gameObject.name : objectName;
            set { if (this is Component c && c.gameObject is not null) c.gameObject.name = value; else objectName = value; }
        }

        public int GetInstanceID() => id;
        internal void NewId() => id = Interlocked.Increment(ref lastId);
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj is not null) EngineLoop.pendingDestroys.Add((obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) => DestroyNow(obj);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            switch (obj)
            {
                case GameObject g:
                    g.Teardown();
                    g.transform.SetParentRaw(null);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the Transform component is not allowed: destroy the GameObject instead.");
                    return;
                case Component c:
                    c.TeardownComponent();
                    c.gameObject.components.Remove(c);
                    break;
                case ScriptableObject s:
                    MonoBehaviour.Call(s, "OnDisable");
                    MonoBehaviour.Call(s, "OnDestroy");
                    break;
            }
            obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            if (g is null) return;
            g.transform.root.gameObject.sceneHandle = SceneManager.DontDestroyHandle;
        }

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, (position, rotation));
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, (position, rotation));
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var l = new List<T>();
            foreach (GameObject g in GameObject.all)
                if (g.activeInHierarchy)
                {
                    if (g is T x) l.Add(x);
                    foreach (Component c in g.components) if (c is T y) l.Add(y);
                }
            return l.ToArray();
        }
    }

    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(false, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);

        internal virtual void TeardownComponent() { }
    }

    public partial class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour m && m.awoken && gameObject is not null && gameObject.activeInHierarchy)
                {
                    if (value) m.Enable(); else m.Disable(false);
                }
            }
        }
        public bool isActiveAndEnabled => enabledValue && gameObject is not null && gameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled, registered;

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Method(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
                for (Type t = type; m == null && t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                return methods[(type, name)] = m;
            }
        }

        /// <summary>Calls a parameterless method by name, if the object has one; exceptions are logged.</summary>
        internal static object Call(Object target, string name)
        {
            MethodInfo m = Method(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                Call(this, "Awake");
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (enabled) Enable();
        }

        internal void Enable()
        {
            if (onEnableCalled) return;
            onEnableCalled = true;
            EngineLoop.Register(this);
            Call(this, "OnEnable");
        }

        internal void Disable(bool stopCoroutines)
        {
            if (stopCoroutines) StopAllCoroutines();
            if (!onEnableCalled) return;
            onEnableCalled = false;
            Call(this, "OnDisable");
        }

        internal override void TeardownComponent()
        {
            Disable(true);
            CancelInvoke();
            if (awoken) Call(this, "OnDestroy");
        }

        internal void RunStart()
        {
            started = true;
            if (Call(this, "Start") is IEnumerator e) StartCoroutine(e);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return new Coroutine(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(Call(this, methodName) as IEnumerator);

        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineLoop.coroutines.ToArray())
                if (c.owner == this && c.Runs(routine)) c.Stop();
        }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in EngineLoop.coroutines.ToArray())
                if (c.owner == this && c.invokeName == null && c.MethodName == methodName) c.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.coroutines.ToArray())
                if (c.owner == this && c.invokeName == null) c.Stop();
        }

        public void Invoke(string methodName, float time) => new Coroutine(this, Invoking(methodName, time), methodName);
        public void CancelInvoke()
        {
            foreach (Coroutine c in EngineLoop.coroutines.ToArray())
                if (c.owner == this && c.invokeName != null) c.Stop();
        }
        public void CancelInvoke(string methodName)
        {
            foreach (Coroutine c in EngineLoop.coroutines.ToArray())
                if (c.owner == this && c.invokeName == methodName) c.Stop();
        }

        IEnumerator Invoking(string methodName, float time)
        {
            yield return time > 0f ? new WaitForSeconds(time) : null;
            Call(this, methodName);
        }

        public static void print(object message) => Debug.Log(message);
    }

    public partial class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;
        bool activeSelfValue = true;

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any integer is accepted as a layer in this stub, unlike Unity, which rejects values
        /// outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => SceneManager.ByHandle(transform.root.gameObject.sceneHandle);

        public GameObject() : this(null) { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name ?? "New Game Object";
            sceneHandle = SceneManager.GetActiveScene().handle;
            Transform t = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            t.gameObject = this;
            transform = t;
            this.components.Add(t);
            all.Add(this);
            foreach (Type type in components) AddComponent(type);
        }

        /// <summary>
        /// This stub only compares the strings, unlike Unity, which also logs an error when the tag
        /// is not defined.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;
        internal void SetActiveRaw(bool value) => activeSelfValue = value;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was != activeInHierarchy) PropagateActive(activeInHierarchy);
        }

        internal void PropagateActive(bool now)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed)
                {
                    if (now) m.Activate(); else m.Disable(true);
                }
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.activeSelfValue) child.gameObject.PropagateActive(now);
        }

        internal void Teardown()
        {
            foreach (Component c in components.ToArray())
            {
                c.TeardownComponent();
                c.destroyed = true;
            }
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Teardown();
            all.Remove(this);
            destroyed = true;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform)) return transform as RectTransform ?? ToRectTransform();
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Cloner.FillEmpty(c);
            if (c is MonoBehaviour m && activeInHierarchy) m.Activate();
            return c;
        }

        RectTransform ToRectTransform()
        {
            Transform old = transform;
            var r = new RectTransform { gameObject = this };
            r.CopyFrom(old);
            components[components.IndexOf(old)] = r;
            transform = r;
            old.destroyed = true;
            return r;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components) if (c.GetType().Name == type) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components) if (c is T t) results.Add(t);
        }

        void Collect<T>(List<T> results, bool includeInactive, bool first)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
                if (c is T t) { results.Add(t); if (first) return; }
            foreach (Transform child in transform.children)
            {
                if (first && results.Count > 0) return;
                child.gameObject.Collect(results, includeInactive, first);
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(l, includeInactive, true);
            return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(l, includeInactive, false); return l.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); Collect(results, includeInactive, false); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Array.FindAll(GetComponentsInChildren<Component>(includeInactive), type.IsInstanceOfType);

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (Transform t = transform; t is not null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (Component c in t.gameObject.components) if (c is T x) l.Add(x);
            return l.ToArray();
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            T[] a = GetComponentsInParent<T>(includeInactive);
            return a.Length > 0 ? a[0] : default;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => all.Find(g => g.activeInHierarchy && g.tag == tag);
    }

    public partial class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var s = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillEmpty(s);
            Awaken(s);
            return s;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal static void Awaken(ScriptableObject s)
        {
            MonoBehaviour.Call(s, "Awake");
            MonoBehaviour.Call(s, "OnEnable");
        }
    }
}
