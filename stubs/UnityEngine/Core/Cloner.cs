// Stand-in for Unity's Instantiate (engine not available): clones a GameObject hierarchy, copying serialized fields and remapping references into the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engineAsm = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, Vector3? pos, Quaternion? rot, bool worldSpace)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            Engine.EnsureContext();
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var made = new List<GameObject>();
            var root = CloneTree(srcGo, map, made);
            root.name = srcGo.name + "(Clone)";
            foreach (var kv in map.ToArray())
                if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map);
            var src = srcGo.transform;
            var t = root.transform;
            if (parent != null) t.SetParent(parent, false);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent == null || worldSpace) { t.position = src.position; t.rotation = src.rotation; }
            if (Engine.buildList == null) Engine.FinishConstruction(made);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<GameObject> made)
        {
            var tr = (Transform)Activator.CreateInstance(src.transform.GetType(), true);
            tr.CopyFrom(src.transform);
            var g = new GameObject(tr, src.name) { tag = src.tag, layer = src.layer };
            g.SetActiveRaw(src.activeSelf);
            made.Add(g);
            map[src] = g; map[src.transform] = tr;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = g.Attach(c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).SetEnabledRaw(b.enabled);
                map[c] = nc;
            }
            foreach (var ch in src.transform.children)
            {
                var cg = CloneTree(ch.gameObject, map, made);
                cg.tr.parentT = tr; tr.children.Add(cg.tr);
            }
            return g;
        }

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == engineAsm;
                foreach (var f in t.GetFields(All))
                {
                    if (f.IsLiteral || f.IsInitOnly && !engine || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (engine || (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType()))
            {
                bool engine = f.DeclaringType.Assembly == engineAsm;
                if (TryCopy(f.GetValue(src), map, engine, 0, out var v)) f.SetValue(dst, v);
            }
        }

        static bool Serializable(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !t.IsPrimitive && !t.IsEnum;

        static bool TryCopy(object v, Dictionary<object, object> map, bool engine, int depth, out object result)
        {
            result = v;
            if (v == null || v is string || v.GetType().IsPrimitive || v is Enum) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
            if (v is Delegate || depth > 10) return false;
            var type = v.GetType();
            // Nested containers such as jagged arrays or a list of lists are copied here too,
            // though Unity's serializer leaves such fields out.
            if (v is Array arr)
            {
                var na = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) if (TryCopy(arr.GetValue(i), map, engine, depth + 1, out var e)) na.SetValue(e, i);
                result = na; return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) nl.Add(TryCopy(item, map, engine, depth + 1, out var e) ? e : null);
                result = nl; return true;
            }
            if (engine && v is IDictionary dict)
            {
                var nd = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry de in dict) nd[de.Key] = TryCopy(de.Value, map, engine, depth + 1, out var e) ? e : null;
                result = nd; return true;
            }
            // A struct is copied whether or not it is marked Serializable; Unity's serializer
            // leaves an unmarked custom struct at its default in the clone.
            if (type.IsValueType)
            {
                if (!HasReferences(type)) return true;
                object boxed = v;
                foreach (var f in Fields(type)) if (TryCopy(f.GetValue(v), map, false, depth + 1, out var e)) f.SetValue(boxed, e);
                result = boxed; return true;
            }
            bool engineClass = engine && type.Assembly == engineAsm;
            if (Serializable(type) || engineClass)
            {
                if (engineClass && map.TryGetValue(v, out var seen)) { result = seen; return true; }
                var n = New(type);
                if (engineClass) map[v] = n;
                foreach (var f in Fields(type)) if (TryCopy(f.GetValue(v), map, engineClass, depth + 1, out var e)) f.SetValue(n, e);
                result = n; return true;
            }
            return engine;
        }

        static object New(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);

        internal static void FillDefaults(object o, int depth = 0)
        {
            foreach (var f in Fields(o.GetType()))
            {
                if (f.DeclaringType.Assembly == engineAsm || f.GetValue(o) != null) continue;
                var t = f.FieldType;
                object v = null;
                if (t == typeof(string)) v = "";
                else if (t.IsArray && t.GetArrayRank() == 1) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                else if (!t.IsValueType && !t.IsAbstract && depth < 7 && Serializable(t) && !typeof(Object).IsAssignableFrom(t)) { v = New(t); FillDefaults(v, depth + 1); }
                if (v != null) f.SetValue(o, v);
            }
        }

        static readonly Dictionary<Type, bool> refCache = new Dictionary<Type, bool>();
        static bool HasReferences(Type t)
        {
            if (refCache.TryGetValue(t, out var r)) return r;
            refCache[t] = false;
            r = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Any(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || HasReferences(f.FieldType)));
            return refCache[t] = r;
        }
    }
}
