// Stand-in for the Unity engine, which cannot be had here: the scenes and prefabs are not written, so their wiring is
// blank. When a component is made, each null public field whose type is a component,
// GameObject, an array or list of them, or a [Serializable] class gets a blank placeholder: a child object named after
// the field, with that component. Placeholders are marked; GetComponent on one adds the missing component blank.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Walks a new component's class chain up to the engine bases by reflection and passes each
    /// public, writable field without [NonSerialized] to Fill. A null GameObject field or concrete
    /// component field gets a placeholder child. Existing array and List elements are filled in
    /// place, while a null array or list becomes an empty one. Values of [Serializable] classes are
    /// made, through a parameterless constructor or uninitialized, and filled in turn down to five
    /// class levels. Transforms, components of the engine's own assembly and objects with three
    /// placeholders up their parent chain get nothing.
    /// </summary>
    internal static class Wiring
    {
        // Placeholders inside placeholders stop here, so types that refer to each other end.
        private const int MaxPlaceholderDepth = 3;
        private const int MaxClassDepth = 5;

        internal static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object)
                || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(object);
        }

        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.IsDefined(typeof(SerializableAttribute), false)
                && (t.Namespace == null || !t.Namespace.StartsWith("System", StringComparison.Ordinal));
        }

        internal static void FillPlaceholders(Component c)
        {
            if (c is Transform || Instantiation.SkipWiring || c.GetType().Assembly == typeof(Object).Assembly)
            {
                return;
            }
            int depth = 0;
            for (Transform t = c.transform; !ReferenceEquals(t, null); t = t.parent)
            {
                if (t.gameObject.isPlaceholder)
                {
                    depth++;
                }
            }
            if (depth >= MaxPlaceholderDepth)
            {
                return;
            }
            FillFields(c, c.GetType(), c.gameObject, 0);
        }

        private static void FillFields(object target, Type type, GameObject owner, int classDepth)
        {
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !f.IsPublic)
                    {
                        continue;
                    }
                    object value = f.GetValue(target);
                    object filled = Fill(value, f.FieldType, f.Name, owner, classDepth);
                    if (!ReferenceEquals(value, filled))
                    {
                        f.SetValue(target, filled);
                    }
                }
            }
        }

        private static object Fill(object value, Type type, string name, GameObject owner, int classDepth)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (!ReferenceEquals(value, null) || (type != typeof(GameObject) && type.IsAbstract))
                {
                    return value;
                }
                GameObject p = new GameObject(name, owner.isAsset);
                p.isPlaceholder = true;
                p.transform.SetParent(owner.transform, false);
                if (type == typeof(GameObject))
                {
                    return p;
                }
                return p.AddComponent(type);
            }
            if (type.IsArray && type.GetArrayRank() == 1 && Fillable(type.GetElementType()))
            {
                Type element = type.GetElementType();
                Array array = (Array)value ?? Array.CreateInstance(element, 0);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = array.GetValue(i);
                    object filled = Fill(item, element, name, owner, classDepth);
                    if (!ReferenceEquals(item, filled))
                    {
                        array.SetValue(filled, i);
                    }
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && Fillable(type.GetGenericArguments()[0]))
            {
                Type element = type.GetGenericArguments()[0];
                IList list = (IList)value ?? (IList)Activator.CreateInstance(type);
                for (int i = 0; i < list.Count; i++)
                {
                    object item = list[i];
                    object filled = Fill(item, element, name, owner, classDepth);
                    if (!ReferenceEquals(item, filled))
                    {
                        list[i] = filled;
                    }
                }
                return list;
            }
            if (IsSerializableClass(type) && classDepth < MaxClassDepth)
            {
                object instance = value ?? New(type);
                FillFields(instance, type, owner, classDepth + 1);
                return instance;
            }
            return value;
        }

        private static bool Fillable(Type t)
        {
            return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) || IsSerializableClass(t);
        }

        private static object New(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
