// Stand-in for the engine's services around the objects: Debug (to standard output), Application (paths under
// StandIn.EngineLoop.BaseFolder, Quit ends the frame loop), PlayerPrefs (kept in a file), JsonUtility, Resources
// (a ScriptableObject's asset is a JSON file named after its path in the Resources folder beside the assembly that
// declares its type; with no such file a load gives null), scenes (no scene files: a loaded scene starts empty),
// events, assertions and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using StandIn;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian,
        Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish,
        Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Debug
    {
        /// <summary>
        /// This is always true here; in Unity it is true only in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => true;

        static void Write(LogType type, string message, string stackTrace, string shown = null)
        {
            Console.Out.WriteLine(type == LogType.Log ? message : type + ": " + (shown ?? message));
            Application.Notify(message, stackTrace, type);
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", Environment.StackTrace);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", exception.ToString());

        /// <summary>
        /// DrawLine and DrawRay draw nothing in this stub; Unity shows the lines in the Scene view,
        /// and in the Game view when gizmos are on.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void Notify(string message, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(message, stackTrace, type);
            if (Environment.CurrentManagedThreadId == EngineLoop.mainThread) logMessageReceived?.Invoke(message, stackTrace, type);
        }

        static string Folder(string sub)
        {
            string p = Path.Combine(EngineLoop.BaseFolder, sub);
            Directory.CreateDirectory(p);
            return p;
        }

        public static string dataPath => Folder("Data");
        public static string streamingAssetsPath => Folder(Path.Combine("Data", "StreamingAssets"));
        public static string consoleLogPath => Path.Combine(EngineLoop.BaseFolder, "Player.log");

        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// isFocused is always true here, and runInBackground is only stored, with no effect on the
        /// loop; Unity tracks window focus and can pause the player when focus is lost.
        /// </summary>
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }

        public static void Quit() => EngineLoop.quitRequested = true;
        /// <summary>
        /// The exit code is ignored, and no process exits here: Quit only makes EngineLoop.Run stop
        /// after the current frame; in Unity the player quits with that code.
        /// </summary>
        public static void Quit(int exitCode) => Quit();
        /// <summary>
        /// This opens nothing; Unity opens the URL with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(EngineLoop.BaseFolder, "PlayerPrefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null && loadedFrom == FilePath) return values;
                loadedFrom = FilePath;
                values = new Dictionary<string, string>();
                if (File.Exists(loadedFrom))
                    foreach (string line in File.ReadAllLines(loadedFrom))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;

        public static void SetInt(string key, int value)
        {
            // Each SetInt rewrites the whole file at once, so values persist without a Save call;
            // Unity keeps changes in memory until Save or a normal quit writes them.
            Values[key] = value.ToString(CultureInfo.InvariantCulture);
            Directory.CreateDirectory(EngineLoop.BaseFolder);
            var sb = new StringBuilder();
            foreach (var kv in values) sb.Append(kv.Key).Append('\t').Append(kv.Value).Append('\n');
            File.WriteAllText(FilePath, sb.ToString());
        }
    }

    public static class JsonUtility
    {
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Cloner.IsSerialized(f)) yield return f;
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, SkipValidation = true,
                       Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        static void WriteObject(Utf8JsonWriter w, object o)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(o.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(o));
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v)
        {
            switch (v)
            {
                case null: w.WriteNullValue(); break;
                case string s: w.WriteStringValue(s); break;
                case bool b: w.WriteBooleanValue(b); break;
                case Enum e: w.WriteNumberValue(Convert.ToInt64(e, CultureInfo.InvariantCulture)); break;
                case float f when float.IsFinite(f): w.WriteNumberValue(f); break;
                case double d when double.IsFinite(d): w.WriteNumberValue(d); break;
                case float or double: w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture), true); break;
                case char c: w.WriteNumberValue(c); break;
                case Object o:
                    w.WriteStartObject();
                    w.WriteNumber("instanceID", o.GetInstanceID());
                    w.WriteEndObject();
                    break;
                case IList list:
                    w.WriteStartArray();
                    foreach (object x in list) WriteValue(w, x);
                    w.WriteEndArray();
                    break;
                default:
                    if (v.GetType().IsPrimitive) w.WriteNumberValue(Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                    else WriteObject(w, v);
                    break;
            }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object o = Cloner.New(type);
            FromJsonOverwrite(json, o);
            return o;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true });
            ReadInto(doc.RootElement, objectToOverwrite);
        }

        static void ReadInto(JsonElement e, object o)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (FieldInfo f in Fields(o.GetType()))
                if (e.TryGetProperty(f.Name, out JsonElement p)) f.SetValue(o, Read(p, f.FieldType, f.GetValue(o)));
        }

        static object Read(JsonElement e, Type t, object existing)
        {
            if (e.ValueKind == JsonValueKind.Null || typeof(Object).IsAssignableFrom(t)) return existing;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive)
                return e.TryGetInt64(out long l) ? Convert.ChangeType(l, t, CultureInfo.InvariantCulture) : Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                if (e.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement x in e.EnumerateArray()) items.Add(Read(x, et, null));
                IList r = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                    if (t.IsArray) r[i] = items[i]; else r.Add(items[i]);
                return r;
            }
            object target = existing ?? Cloner.New(t);
            ReadInto(e, target);
            return target;
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest { asset = Load(path, typeof(T)) };

        // The asset's values are set on the new object before its Awake and OnEnable run, as the engine loads one.
        static Object Load(string path, Type type)
        {
            // Only ScriptableObject types with a matching JSON file load; any other asset type
            // gives null here, whereas Unity loads any kind of asset kept in a Resources folder.
            string file = Path.Combine(Path.GetDirectoryName(type.Assembly.Location), "Resources", path + ".json");
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || !File.Exists(file)) return null;
            var s = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillEmpty(s);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), s);
            s.name = Path.GetFileName(path);
            ScriptableObject.Awaken(s);
            return s;
        }
        /// <summary>
        /// This unloads nothing and just completes on the next frame; Unity frees assets that
        /// nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public abstract class PropertyAttribute : Attribute { public int order { get; set; } }
    public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public class SpaceAttribute : PropertyAttribute { public readonly float height; public SpaceAttribute() : this(8f) { } public SpaceAttribute(float height) { this.height = height; } }
    public class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    public class MultilineAttribute : PropertyAttribute { public readonly int lines; public MultilineAttribute() : this(3) { } public MultilineAttribute(int lines) { this.lines = lines; } }
    public class TextAreaAttribute : PropertyAttribute { public readonly int minLines, maxLines; public TextAreaAttribute() : this(3, 3) { } public TextAreaAttribute(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; } }
    public class ColorUsageAttribute : PropertyAttribute { public readonly bool showAlpha, hdr; public ColorUsageAttribute(bool showAlpha, bool hdr = false) { this.showAlpha = showAlpha; this.hdr = hdr; } }
    public class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    public class DisallowMultipleComponent : Attribute { }
    public class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
}

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; }
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static bool raiseExceptions = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added at run time are held here; Unity's UnityEvent also invokes
        /// persistent listeners set up in the Inspector and saved with the object.
        /// </summary>
        [NonSerialized] readonly List<Delegate> calls = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) calls.Add(d); }
        protected void Remove(Delegate d) => calls.Remove(d);
        protected Delegate[] Calls => calls.ToArray();
        public void RemoveAllListeners() => calls.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in Calls) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Calls) a(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Calls) a(arg0, arg1); }
    }
}
