// Stand-in for the Unity engine (UnityEngine): the serializer's part that the scripts rely on.
// AddComponent fills serialized class fields, arrays and lists as the inspector would; Instantiate
// clones a subtree and copies serialized fields, with references inside the subtree pointing to the
// clones and serialized classes, arrays and lists copied deep.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        /// <summary>
        /// Filling and copying stop below 7 nested levels in this stub, while Unity's serializer
        /// depth limit is 10 levels.
        /// </summary>
        const int MaxDepth = 7;

        static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
            && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && !(t.Namespace ?? "").StartsWith("System");

        static bool IsSerializable(Type t, bool element = false)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t) || IsSerializableClass(t)) return true;
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
            if (element) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), true);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0], true);
            return false;
        }

        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            if (_fields.TryGetValue(type, out var found)) return found;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType) && IsSerializable(f.FieldType))
                        list.Add(f);
            }
            return _fields[type] = list.ToArray();
        }

        static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        /// <summary>What the inspector gives a new component: no null class, array or list.</summary>
        internal static void Fill(object target, int depth = 0)
        {
            if (depth > MaxDepth) return;
            foreach (var f in Fields(target.GetType()))
            {
                var t = f.FieldType;
                var value = f.GetValue(target);
                if (IsSerializableClass(t))
                {
                    if (value == null) f.SetValue(target, value = New(t));
                    Fill(value, depth + 1);
                }
                else if (t.IsArray)
                {
                    if (value == null) f.SetValue(target, value = Array.CreateInstance(t.GetElementType(), 0));
                    FillElements((IList)value, t.GetElementType(), depth);
                }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    if (value == null) f.SetValue(target, value = Activator.CreateInstance(t));
                    FillElements((IList)value, t.GetGenericArguments()[0], depth);
                }
            }
        }

        static void FillElements(IList list, Type element, int depth)
        {
            if (!IsSerializableClass(element)) return;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == null) list[i] = New(element);
                Fill(list[i], depth + 1);
            }
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var clone) ? clone : o;
            if (type.IsArray)
            {
                var src = (Array)value;
                var dst = Array.CreateInstance(type.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(Copy(src.GetValue(i), type.GetElementType(), map, depth), i);
                return dst;
            }
            if (value is IList list && type.IsGenericType)
            {
                var dst = (IList)Activator.CreateInstance(type);
                foreach (var item in list) dst.Add(Copy(item, type.GetGenericArguments()[0], map, depth));
                return dst;
            }
            if (IsSerializableClass(value.GetType()) && depth <= MaxDepth)
            {
                // The copy keeps the value's own runtime class. Without SerializeReference,
                // Unity's serializer stores a field by its declared type, so a derived instance
                // comes back as the base class.
                var dst = New(value.GetType());
                CopyFields(value, dst, map, depth + 1);
                return dst;
            }
            return value;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, depth));
        }

        internal static Object Instantiate(Object original)
        {
            // Materials and textures keep their original names here, unlike Unity, which appends
            // "(Clone)" to the name of any instantiated object, as done below for game objects.
            if (original is Material m) return new Material(m);
            if (original is Texture2D tex) return tex.Copy();
            var go = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(go, null, map, pairs);
            root.name = go.name + "(Clone)";
            root.transform.localPosition = go.transform.position;
            root.transform.localRotation = go.transform.rotation;
            foreach (var (src, dst) in pairs)
            {
                CopyFields(src, dst, map, 0);
                if (src is Behaviour sb) ((Behaviour)dst).enabled = sb.enabled;
            }
            if (root.activeInHierarchy) Engine.ActivationChanged(root, false);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name);
            dst._activeSelf = false;
            var st = (RectTransform)src.transform;
            var dt = (RectTransform)dst.transform;
            if (parent != null)
            {
                Engine.roots.Remove(dt);
                dt._parent = parent;
                parent.children.Add(dt);
            }
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            dt.sizeDelta = st.sizeDelta;
            dt.pivot = st.pivot;
            map[src] = dst;
            map[st] = dt;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.Attach(dst);
                map[c] = clone;
                pairs.Add((c, clone));
            }
            foreach (var child in src.transform.children)
                CloneTree(child.gameObject, dt, map, pairs);
            dst._activeSelf = src._activeSelf;
            return dst;
        }
    }
}
