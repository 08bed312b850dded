// Stand-in for Unity's serializer: creates null serializable fields and clones objects for Instantiate, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t == typeof(object) || t.IsPointer) return false;
            if (t.Assembly == engine && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.IsGenericType && typeof(IEnumerable).IsAssignableFrom(t));
        }

        static IEnumerable<FieldInfo> AllFields(Type type, Type stop)
        {
            for (var t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields)) yield return f;
        }

        // Unity's serializer never leaves a serializable field null: strings, arrays, lists and [Serializable] classes are created.
        internal static void InitFields(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in AllFields(target.GetType(), typeof(Object)))
            {
                if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                var v = NewValue(f.FieldType, depth);
                if (v != null) f.SetValue(target, v);
            }
        }

        static object NewValue(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || t.IsAbstract) return null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            var v = Activator.CreateInstance(t, true);
            InitFields(v, depth + 1);
            return v;
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Action<Transform> place)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                var map0 = new Dictionary<Object, Object> { [original] = copy };
                CopyFields(original, copy, map0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) so.Created();
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            Engine.BeginDefer();
            GameObject root;
            try
            {
                root = CloneHierarchy(sourceGo.transform, null, map);
                root.name = sourceGo.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
                    else if (pair.Key is RectTransform rsrc) CopyFields(rsrc, pair.Value, map);
                root.transform.localScale = sourceGo.transform.localScale;
                if (parent != null) root.transform.SetParent(parent, false);
                if (parent == null || worldPositionStays && place == null)
                {
                    root.transform.position = sourceGo.transform.position;
                    root.transform.rotation = sourceGo.transform.rotation;
                }
                place?.Invoke(root.transform);
                foreach (var c in map.Values.OfType<Component>()) Engine.ComponentAdded(c);
            }
            finally { Engine.EndDefer(); }
            return original is Component ? map[original] : root;
        }

        static GameObject CloneHierarchy(Transform src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.gameObject.name);
            map[src.gameObject] = go;
            go.layer = src.gameObject.layer;
            go.tag = src.gameObject.tag;
            go.isStatic = src.gameObject.isStatic;
            go.SetActive(src.gameObject.activeSelf);
            if (src is RectTransform) go.Attach((Component)Activator.CreateInstance(typeof(RectTransform), true));
            map[src] = go.transform;
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = src.localPosition;
            go.transform.localRotation = src.localRotation;
            go.transform.localScale = src.localScale;
            foreach (var c in src.gameObject.components.ToList())
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.isAsset = go.isAsset;
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in src.children.ToList()) CloneHierarchy(child, go.transform, map);
            return go;
        }

        // Script fields are copied as Unity serializes them; the stand-in's own built-in components copy all their state.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in AllFields(src.GetType(), typeof(Component)))
            {
                if (f.IsStatic || f.IsLiteral) continue;
                bool builtIn = f.DeclaringType.Assembly == engine;
                if (f.DeclaringType == typeof(Object) || f.DeclaringType == typeof(MonoBehaviour) || f.DeclaringType == typeof(Transform) || f.DeclaringType == typeof(Behaviour)) continue;
                if (!builtIn && !IsSerialized(f)) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            }
            if (src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType && t.Assembly == engine) return v;
            if (depth > 7) return v;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var e in list) copy.Add(CopyValue(e, map, depth + 1));
                return copy;
            }
            if (v is IDictionary dict) return Activator.CreateInstance(t, dict);
            if (v is Delegate || !t.IsDefined(typeof(SerializableAttribute), false)) return v;
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null && !t.IsValueType) return v;
            var clone = Activator.CreateInstance(t, true);
            foreach (var f in AllFields(t, null))
                if (IsSerialized(f)) f.SetValue(clone, CopyValue(f.GetValue(v), map, depth + 1));
            return clone;
        }
    }
}
