// Stand-in for the Unity engine, which cannot be had here: the base of every engine object, with Unity's null
// (a destroyed object == null and is false), Destroy, DontDestroyOnLoad, Instantiate and FindObjectOfType.
using System;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's base object. Identity and hash come from an instance id taken from one
    /// shared counter, and the destroyed flag alone decides comparisons with null and the bool
    /// conversion. Destroy passes only live objects on to EngineLoop, and DontDestroyOnLoad marks
    /// the root GameObject of the given GameObject or component.
    /// </summary>
    public class Object
    {
        private static int lastInstanceId;
        private readonly int instanceId = Interlocked.Increment(ref lastInstanceId);
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        internal static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null);
            bool bNull = ReferenceEquals(b, null);
            if (aNull && bNull)
            {
                return true;
            }
            if (bNull)
            {
                return a.destroyed;
            }
            if (aNull)
            {
                return b.destroyed;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return destroyed;
            }
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        // Goes at the end of the frame once t seconds of game time have passed.
        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj))
            {
                EngineLoop.ScheduleDestroy(obj, t);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (ReferenceEquals(go, null) && target is Component c)
            {
                go = c.gameObject;
            }
            if (IsAlive(go))
            {
                go.transform.root.gameObject.keptOnLoad = true;
            }
        }

        public static Object Instantiate(Object original)
        {
            return Instantiation.Copy(original, null, null);
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineLoop.FindLive(type))
            {
                return o;
            }
            return null;
        }
    }
}
