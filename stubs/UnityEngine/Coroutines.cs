// Stand-in for the Unity engine, which cannot be had here: coroutines. They run to their first yield at once; then
// WaitForSeconds waits game time, WWW waits until done, a Coroutine until it ends, anything else one frame.
// A yielded IEnumerator runs nested. They end with their object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Each Coroutine holds a stack of enumerators. Step advances the top one, pushes a yielded
    /// IEnumerator and runs it at once, and pops finished ones. At any other yield it stops and
    /// records that yield in waitingFor, with resumeTime for WaitForSeconds. StepAll resumes a
    /// coroutine only when Ready says its wait is over, never twice in one frame, and ends those
    /// whose object is destroyed or inactive. An exception thrown inside a coroutine is logged and
    /// ends it, as in Unity.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeTime;
        internal int lastStepFrame;
        internal bool done;

        internal Coroutine()
        {
        }

        internal bool Ready()
        {
            if (waitingFor is WaitForSeconds)
            {
                return Time.time + 1e-4f >= resumeTime;
            }
            if (waitingFor is WWW www)
            {
                return www.isDone;
            }
            if (waitingFor is Coroutine other)
            {
                return other.done;
            }
            return true;
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.methodName = name;
            c.stack.Push(routine);
            if (!owner.gameObject.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            running.Add(c);
            Step(c);
            return c;
        }

        internal static Coroutine StartByName(MonoBehaviour owner, string name, object value, bool hasArg)
        {
            MethodInfo m = EngineLoop.FindMethod(owner.GetType(), name, hasArg, value);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + name + "' couldn't be started!");
                return null;
            }
            IEnumerator routine;
            try
            {
                routine = (IEnumerator)m.Invoke(owner, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            return Start(owner, routine, name);
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (ReferenceEquals(c.owner, owner) && !c.done && which(c))
                {
                    c.done = true;
                    running.Remove(c);
                }
            }
        }

        internal static void StepAll()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done)
                {
                    continue;
                }
                if (c.owner.destroyed || c.owner.gameObject.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                if (c.lastStepFrame != Time.frameCount && c.Ready())
                {
                    Step(c);
                }
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine c in running)
            {
                c.done = true;
            }
            running.Clear();
        }

        private static void Finish(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
        }

        private static void Step(Coroutine c)
        {
            c.lastStepFrame = Time.frameCount;
            c.waitingFor = null;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.done)
                {
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingFor = yielded;
                if (yielded is WaitForSeconds wait)
                {
                    c.resumeTime = Time.time + wait.seconds;
                }
                return;
            }
        }
    }
}
