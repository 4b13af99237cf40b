// Stand-in for the recorder package's base types that the recorder files under src/ build on: a recorder with
// its settings, a disposable recorder input, an input filter and the store-in-scene marker. Nothing is recorded.
using System;

namespace UnityEngine.Recorder
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StoreInSceneAttribute : Attribute { }

    public abstract class RecorderSettings : ScriptableObject { }

    public abstract class Recorder : ScriptableObject
    {
        public abstract RecorderSettings settings { get; set; }
    }

    public class RecorderInput : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public class InputFilter
    {
        public string title;
        public Type type;
        public InputFilter(string title, Type type) { this.title = title; this.type = type; }
    }
}
