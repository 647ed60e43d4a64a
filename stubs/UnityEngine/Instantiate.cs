// Stand-in for the Unity engine (no rendering): Object.Instantiate - a deep copy of a GameObject tree
// whose components get the fields Unity would serialize, with references into the tree re-pointed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        /// <summary>
        /// Only GameObjects and components are cloned here. Any other Object, such as a
        /// ScriptableObject, throws NotSupportedException, and so does a null original. Unity
        /// clones any Object and throws ArgumentException for null.
        /// </summary>
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            var source = original switch
            {
                GameObject go => go,
                Component c => c.gameObject,
                _ => throw new NotSupportedException("Instantiate copies GameObjects and components only.")
            };
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var copy = CloneTree(source, map, pairs);
            copy.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs) CopyFields(from, to, map, 0);

            var t = copy.transform;
            if (!parent || worldPositionStays)
            {
                t.localPosition = source.transform.position;
                t.localRotation = source.transform.rotation;
                t.localScale = source.transform.lossyScale;
                t.SetParent(parent, true);
            }
            else t.SetParent(parent, false);
            // Awake and OnEnable run now for the parts that are active in the hierarchy.
            copy.SetActive(source.activeSelf);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag, isStatic = source.isStatic };
            copy.SetActive(false);
            map[source] = copy;
            foreach (var c in source.components)
            {
                if (c.destroyed) continue;
                var componentCopy = c is Transform && c.GetType() == typeof(Transform) ? copy.transform : copy.AddComponentOnly(c.GetType());
                map[c] = componentCopy;
                pairs.Add((c, componentCopy));
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CloneTree(child.gameObject, map, pairs);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.SetActive(child.gameObject.activeSelf);
            }
            return copy;
        }

        // Unity's rules: public or [SerializeField] fields, not static/readonly/[NonSerialized], of a
        // serializable type. Nested [Serializable] values are copied, not shared (depth limit 10).
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (var type = from.GetType(); type != null && type != typeof(object); type = type.BaseType)
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !IsSerializable(f.FieldType))
                    continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace?.StartsWith("System") != true;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map, depth));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (depth >= 10) return null;
            var copy = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
    }
}
