// Stand-in for the engine's serializer as Instantiate and AddComponent use it: copies an object tree with its
// components' serialized fields (references inside the tree point at the copies), and gives new components and
// scriptable objects empty strings, arrays, lists and plain serializable objects instead of null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Stand-in types (this assembly and the other engine stand-ins) keep all their state in fields: copy them all.
        static bool IsEngine(Type t) => t.Assembly == typeof(Object).Assembly || t.Assembly.GetName().Name.StartsWith("Unity");

        static bool Skipped(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour)
            || t == typeof(GameObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(ScriptableObject);

        static bool IsSerializedType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializedType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializedType(t.GetGenericArguments()[0]);
            if (t.IsValueType) return !t.IsGenericType;
            if (t.IsAbstract || t.IsInterface || t.Namespace?.StartsWith("System") == true || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || IsEngine(t);
        }

#pragma warning disable SYSLIB0050
        static bool NotSerialized(FieldInfo f) => (f.Attributes & FieldAttributes.NotSerialized) != 0;
#pragma warning restore SYSLIB0050

        internal static bool IsSerialized(FieldInfo f) => !NotSerialized(f) && !f.IsInitOnly && !f.IsLiteral
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializedType(f.FieldType);

        /// <summary>The fields an Instantiate copies for one object, base classes included.</summary>
        static FieldInfo[] CopiedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] r)) return r;
                var l = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (Skipped(t)) continue;
                    bool engine = IsEngine(t);
                    foreach (FieldInfo f in t.GetFields(Fields))
                        if (engine ? !NotSerialized(f) && !f.IsLiteral : IsSerialized(f)) l.Add(f);
                }
                return fieldCache[type] = l.ToArray();
            }
        }

        static readonly Dictionary<Type, FieldInfo[]> fillCache = new Dictionary<Type, FieldInfo[]>();

        internal static void FillEmpty(object o, int depth = 0)
        {
            FieldInfo[] fields;
            lock (fillCache)
                if (!fillCache.TryGetValue(o.GetType(), out fields))
                {
                    var l = new List<FieldInfo>();
                    for (Type t = o.GetType(); t != null && !IsEngine(t); t = t.BaseType)
                        foreach (FieldInfo f in t.GetFields(Fields))
                            if (IsSerialized(f) && !f.FieldType.IsValueType && !typeof(Object).IsAssignableFrom(f.FieldType)) l.Add(f);
                    fillCache[o.GetType()] = fields = l.ToArray();
                }
            foreach (FieldInfo f in fields)
            {
                if (f.GetValue(o) != null) continue;
                Type ft = f.FieldType;
                if (ft == typeof(string)) f.SetValue(o, "");
                else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                else if (depth < 7 && (!IsEngine(ft) || ft.GetConstructor(Type.EmptyTypes) != null))
                {
                    object child = New(ft);
                    f.SetValue(o, child);
                    FillEmpty(child, depth + 1);
                }
            }
        }

        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            // A null string, array, list or serializable class in a copied field stays null in the
            // copy. Unity's serializer keeps no null for these, so there the copy gets an empty
            // one.
            foreach (FieldInfo f in CopiedFields(src.GetType()))
                f.SetValue(dst, Value(f.GetValue(src), map));
        }

        static object Value(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is MemberInfo || v is Assembly) return v;
            if (t.IsValueType)
            {
                FieldInfo[] fs = CopiedFields(t);
                if (Array.TrueForAll(fs, f => f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string))) return v;
                object s = Activator.CreateInstance(t);
                foreach (FieldInfo f in fs) f.SetValue(s, Value(f.GetValue(v), map));
                return s;
            }
            if (map.TryGetValue(v, out object done)) return done;
            switch (v)
            {
                case Array a:
                    var ca = (Array)a.Clone();
                    map[v] = ca;
                    Type et = t.GetElementType();
                    if (a.Rank == 1 && !et.IsPrimitive && !et.IsEnum && et != typeof(string))
                        for (int i = 0; i < a.Length; i++) ca.SetValue(Value(a.GetValue(i), map), i);
                    return ca;
                case IList list when t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>):
                    var cl = (IList)Activator.CreateInstance(t);
                    map[v] = cl;
                    foreach (object x in list) cl.Add(Value(x, map));
                    return cl;
                case IDictionary dict when t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>):
                    var cd = (IDictionary)Activator.CreateInstance(t);
                    map[v] = cd;
                    foreach (DictionaryEntry e in dict) cd[Value(e.Key, map)] = Value(e.Value, map);
                    return cd;
            }
            if (t.Namespace?.StartsWith("System") == true) return v;
            object c = New(t);
            map[v] = c;
            CopyFields(v, c, map);
            return c;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var g = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            map[src] = g;
            map[src.transform] = g.transform;
            g.layer = src.layer;
            g.tag = src.tag;
            g.isStatic = src.isStatic;
            g.hideFlags = src.hideFlags;
            g.SetActiveRaw(src.activeSelf);
            Transform st = src.transform, gt = g.transform;
            gt.localPosition = st.localPosition;
            gt.localRotation = st.localRotation;
            gt.localScale = st.localScale;
            if (st is RectTransform sr && gt is RectTransform gr)
            {
                gr.anchorMin = sr.anchorMin;
                gr.anchorMax = sr.anchorMax;
                gr.pivot = sr.pivot;
                gr.sizeDelta = sr.sizeDelta;
            }
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var nc = (Component)New(c.GetType());
                nc.gameObject = g;
                g.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in st.children)
                CopyTree(child.gameObject, map).transform.SetParentRaw(gt);
            return g;
        }

        internal static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3 position, Quaternion rotation)? pose)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                var copy = (Object)New(original.GetType());
                copy.NewId();
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject s) ScriptableObject.Awaken(s);
                return copy;
            }

            GameObject g = CopyTree(src, map);
            g.name = src.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component c && c is not Transform) CopyFields(c, pair.Value, map);

            Transform t = g.transform;
            if (parent is not null)
            {
                t.SetParentRaw(parent);
                if (pose.HasValue) t.SetPositionAndRotation(pose.Value.position, pose.Value.rotation);
                else if (worldSpace) t.SetPositionAndRotation(src.transform.position, src.transform.rotation);
            }
            else if (pose.HasValue) t.SetPositionAndRotation(pose.Value.position, pose.Value.rotation);
            else t.SetPositionAndRotation(src.transform.position, src.transform.rotation);

            if (g.activeInHierarchy) g.PropagateActive(true);
            return (Object)map[original];
        }
    }
}
