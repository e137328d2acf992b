// Stand-in for the Unity engine, which cannot be had here: Instantiate, a live copy of an object tree with its
// components and their field values (references inside the tree point into the copy), awoken once complete.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Clones a GameObject tree in two passes. CopyTree builds the objects and blank components and
    /// records source-to-copy pairs in a reference map. CopyFields then fills the copies through
    /// that map, so references inside the tree land on the copy.
    /// </summary>
    internal static class Instantiation
    {
        private static int copying;
        private static int copyingFields;

        // While set, components made are awoken only when the copy is complete.
        internal static bool Copying { get { return copying > 0; } }

        // While set, components made get no placeholders (their fields are about to be copied).
        internal static bool SkipWiring { get { return copyingFields > 0; } }

        internal static Object Copy(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component comp)
            {
                source = comp.gameObject;
            }
            if (source == null)
            {
                return CloneAsset(original);
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root;
            copying++;
            try
            {
                copyingFields++;
                try
                {
                    root = CopyTree(source, null, map, pairs);
                }
                finally
                {
                    copyingFields--;
                }
                root.name = source.name + "(Clone)";
                root.transform.localPosition = position ?? source.transform.position;
                root.transform.localRotation = rotation ?? source.transform.rotation;
                foreach (KeyValuePair<Component, Component> p in pairs)
                {
                    CopyFields(p.Key, p.Value, p.Key.GetType(), map);
                }
                foreach (KeyValuePair<Component, Component> p in pairs)
                {
                    Wiring.FillPlaceholders(p.Value);
                }
            }
            finally
            {
                copying--;
            }
            EngineLoop.AwakePending();
            object result;
            return map.TryGetValue(original, out result) ? (Object)result : root;
        }

        private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = new GameObject(src.name, false);
            dst.tag = src.tag;
            dst.isPlaceholder = src.isPlaceholder;
            if (!src.activeSelf)
            {
                dst.SetActive(false);
            }
            map[src] = dst;
            map[src.transform] = dst.transform;
            if (parent != null)
            {
                dst.transform.SetParent(parent, false);
            }
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components.ToArray())
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = dst;
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).enabled = b.enabled;
                }
                dst.components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
                EngineLoop.ComponentAdded(copy);
            }
            foreach (Transform child in src.transform.children.ToArray())
            {
                CopyTree(child.gameObject, dst.transform, map, pairs);
            }
            return dst;
        }

        private static Object CloneAsset(Object original)
        {
            // MemberwiseClone gives a shallow copy, so arrays, lists and nested class instances
            // stay shared with the original, whereas Unity copies an asset's serialized data into
            // new containers.
            MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            Object copy = (Object)clone.Invoke(original, null);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // Every field below the engine's own base classes; delegates and non-serializable objects keep the copy's own value.
        private static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            // Private fields without SerializeField and fields marked NonSerialized are copied as
            // well, whereas Unity's Instantiate copies only serialized fields.
            for (Type t = type; t != null && !Wiring.IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value;
                    if (TryClone(f.GetValue(src), map, out value))
                    {
                        f.SetValue(dst, value);
                    }
                }
            }
        }

        private static bool TryClone(object value, Dictionary<object, object> map, out object result)
        {
            result = value;
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return true;
            }
            object mapped;
            if (map.TryGetValue(value, out mapped))
            {
                result = mapped;
                return true;
            }
            if (value is Object)
            {
                return true;
            }
            if (value is Delegate)
            {
                return false;
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    object element;
                    copy.SetValue(TryClone(array.GetValue(i), map, out element) ? element : null, i);
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value)
                {
                    object element;
                    copy.Add(TryClone(item, map, out element) ? element : null);
                }
                result = copy;
                return true;
            }
            if (Wiring.IsSerializableClass(type))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                // A plain class object reached from two fields stays one shared copy through the
                // map, whereas Unity's serializer without SerializeReference gives each field its
                // own instance.
                map[value] = copy;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object fieldValue;
                        f.SetValue(copy, TryClone(f.GetValue(value), map, out fieldValue) ? fieldValue : null);
                    }
                }
                result = copy;
                return true;
            }
            return false;
        }
    }
}
