// Stand-in for the Unity engine, which cannot be had here: the frame loop and the host-facing API.
// Everything (Awake, Start, Update, FixedUpdate, coroutines, messages) runs on the thread that calls Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const int FramesPerSecond = 30;

        private static readonly List<GameObject> live = new List<GameObject>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> prefabCache = new Dictionary<string, GameObject>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<Component> awaitingAwake = new List<Component>();
        private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        private static int assetDepth;
        private static int buildDepth;
        private static string pendingLevel;
        private static LoopContext context;

        // ---- host settings ----

        /// <summary>Application.platform; a desktop player unless the host says otherwise.</summary>
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.WindowsPlayer;

        /// <summary>The file PlayerPrefs are kept in.</summary>
        public static string PrefsPath
        {
            get { return PlayerPrefs.FilePath; }
            set { PlayerPrefs.FilePath = value; }
        }

        /// <summary>Called by Application.Quit (after OnApplicationQuit); the host ends itself there.</summary>
        public static Action QuitHook { get; set; }

        /// <summary>True once Application.Quit was called; Run and RunUntil return early.</summary>
        public static bool QuitRequested { get; internal set; }

        // ---- scene and prefab tables ----

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>A prefab: make() builds a template (not live, never updated) that Instantiate copies.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> make)
        {
            prefabs[path] = make;
            prefabCache.Remove(path);
        }

        /// <summary>Builds the named scene now (as Application.LoadLevel does at a frame's end).</summary>
        public static void LoadLevel(string name)
        {
            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Build(() =>
            {
                foreach (GameObject go in Snapshot())
                {
                    if (!go.destroyed && ReferenceEquals(go.transform.parent, null) && !go.keptOnLoad)
                    {
                        DestroyNow(go);
                    }
                }
                Application.loadedLevelName = name;
                build();
            });
        }

        /// <summary>Runs build; components made in it are awoken together once it returns.</summary>
        public static void Build(Action build)
        {
            SynchronizationContext outer = EnterContext();
            buildDepth++;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                buildDepth--;
            }
            try
            {
                if (buildDepth == 0)
                {
                    AwakePending();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outer);
            }
        }

        // ---- the loop ----

        public static void Frame()
        {
            SynchronizationContext outer = EnterContext();
            try
            {
                RunFrame();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outer);
            }
        }

        private static void RunFrame()
        {
            // deltaTime is always 1/30 s, and Time.time grows by that much each frame however much
            // real time passed, whereas Unity measures each frame's real duration.
            Time.BeginFrame(1f / FramesPerSecond);
            Input.BeginFrame();
            context.Drain();
            AwakePending();

            List<MonoBehaviour> behaviours = ActiveBehaviours();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!b.started && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    CallMessage(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started && b.isActiveAndEnabled && !b.destroyed)
                {
                    // FixedUpdate runs exactly once per frame here, on the same 1/30 s step,
                    // whereas Unity runs it zero or more times per frame on its own fixed
                    // timestep.
                    CallMessage(b, "FixedUpdate");
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started && b.isActiveAndEnabled && !b.destroyed)
                {
                    CallMessage(b, "Update");
                }
            }
            Coroutines.StepAll();
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started && b.isActiveAndEnabled && !b.destroyed)
                {
                    CallMessage(b, "LateUpdate");
                }
            }
            ProcessDestroys();
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadLevel(level);
            }
        }

        /// <summary>Runs frames for the given seconds of game time, paced at 30 frames a second of real time.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(seconds > 0f ? 1 : 0, (int)Math.Round(seconds * FramesPerSecond));
            Stopwatch watch = Stopwatch.StartNew();
            for (int i = 1; i <= frames && !QuitRequested; i++)
            {
                Frame();
                Pace(watch, i);
            }
        }

        /// <summary>Runs paced frames until done() is true (checked before each frame) or the real-time timeout passes.</summary>
        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            for (int i = 1; !QuitRequested; i++)
            {
                if (done())
                {
                    return true;
                }
                if (watch.Elapsed.TotalSeconds >= timeoutSeconds)
                {
                    return false;
                }
                Frame();
                Pace(watch, i);
            }
            return done();
        }

        private static void Pace(Stopwatch watch, int frame)
        {
            double ahead = (double)frame / FramesPerSecond - watch.Elapsed.TotalSeconds;
            if (ahead > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
        }

        /// <summary>Destroys every object and clears all engine state (tables, settings, time, input, prefs cache).</summary>
        public static void Reset()
        {
            foreach (GameObject go in Snapshot())
            {
                if (!go.destroyed && ReferenceEquals(go.transform.parent, null))
                {
                    DestroyNow(go);
                }
            }
            lock (live)
            {
                live.Clear();
            }
            Coroutines.Clear();
            scenes.Clear();
            prefabs.Clear();
            prefabCache.Clear();
            destroyQueue.Clear();
            awaitingAwake.Clear();
            assetDepth = 0;
            buildDepth = 0;
            pendingLevel = null;
            Platform = RuntimePlatform.WindowsPlayer;
            QuitHook = null;
            QuitRequested = false;
            Application.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            if (context != null)
            {
                context.Clear();
            }
        }

        /// <summary>The live objects, roots and children, in the order they were made.</summary>
        public static GameObject[] Objects()
        {
            return Array.FindAll(Snapshot(), go => !go.destroyed);
        }

        /// <summary>True for a blank placeholder made for an unwired serialized field.</summary>
        public static bool IsPlaceholder(GameObject go)
        {
            return !ReferenceEquals(go, null) && go.isPlaceholder;
        }

        /// <summary>Delivers OnTriggerEnter(other's collider) to every behaviour of target (a collider is added to other if it has none).</summary>
        public static void Trigger(GameObject target, GameObject other)
        {
            Collider c = other.GetComponent<Collider>();
            if (c == null)
            {
                c = other.AddComponent<Collider>();
            }
            SynchronizationContext outer = EnterContext();
            try
            {
                foreach (Component comp in target.components.ToArray())
                {
                    if (comp is MonoBehaviour mb && mb.awoken && !mb.destroyed && target.activeInHierarchy)
                    {
                        CallMessage(mb, "OnTriggerEnter", c);
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outer);
            }
        }

        // ---- internals ----

        internal static bool BuildingAsset { get { return assetDepth > 0; } }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject go in Snapshot())
            {
                if (!go.destroyed)
                {
                    yield return go;
                }
            }
        }

        internal static IEnumerable<Object> FindLive(Type type)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static void Register(GameObject go)
        {
            lock (live)
            {
                live.Add(go);
            }
        }

        private static GameObject[] Snapshot()
        {
            lock (live)
            {
                return live.ToArray();
            }
        }

        internal static GameObject LoadPrefab(string path)
        {
            GameObject template;
            if (prefabCache.TryGetValue(path, out template) && !template.destroyed)
            {
                return template;
            }
            Func<GameObject> make;
            if (!prefabs.TryGetValue(path, out make))
            {
                return null;
            }
            assetDepth++;
            try
            {
                template = make();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                template = null;
            }
            finally
            {
                assetDepth--;
            }
            if (template != null)
            {
                prefabCache[path] = template;
            }
            return template;
        }

        internal static void UnloadUnused()
        {
            prefabCache.Clear();
        }

        internal static void RequestLevel(string name)
        {
            pendingLevel = name;
        }

        internal static void ComponentAdded(Component c)
        {
            Wiring.FillPlaceholders(c);
            if (c.owner.isAsset || c is Transform)
            {
                return;
            }
            if (buildDepth > 0 || Instantiation.Copying)
            {
                awaitingAwake.Add(c);
            }
            else if (c.owner.activeInHierarchy)
            {
                Awaken(c);
            }
        }

        internal static void AwakePending()
        {
            while (awaitingAwake.Count > 0 && buildDepth == 0 && !Instantiation.Copying)
            {
                Component[] batch = awaitingAwake.ToArray();
                awaitingAwake.Clear();
                foreach (Component c in batch)
                {
                    if (!c.destroyed && c.owner.activeInHierarchy)
                    {
                        Awaken(c);
                    }
                }
            }
        }

        private static void Awaken(Component c)
        {
            if (c.awoken)
            {
                return;
            }
            c.awoken = true;
            if (c is MonoBehaviour)
            {
                CallMessage(c, "Awake");
                if (((Behaviour)c).enabled && !c.destroyed && c.owner.activeInHierarchy)
                {
                    CallMessage(c, "OnEnable");
                }
            }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (go.isAsset || go.destroyed)
            {
                return;
            }
            List<GameObject> changed = new List<GameObject>();
            CollectActiveSelf(go.transform, changed);
            foreach (GameObject g in changed)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c.destroyed || !(c is MonoBehaviour mb) || awaitingAwake.Contains(c))
                    {
                        continue;
                    }
                    if (active && !mb.awoken)
                    {
                        Awaken(mb);
                    }
                    else if (active && mb.enabled)
                    {
                        CallMessage(mb, "OnEnable");
                    }
                    else if (!active && mb.awoken)
                    {
                        Coroutines.Stop(mb, r => true);
                        if (mb.enabled)
                        {
                            CallMessage(mb, "OnDisable");
                        }
                    }
                }
            }
        }

        // The object and the descendants whose own flags let the change through.
        private static void CollectActiveSelf(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (Transform child in t.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    CollectActiveSelf(child, list);
                }
            }
        }

        private static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                list.Add(t.gameObject);
                for (int i = t.children.Count - 1; i >= 0; i--)
                {
                    stack.Push(t.children[i]);
                }
            }
            return list;
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in Snapshot())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour mb && mb.awoken && mb.enabled && !mb.destroyed)
                    {
                        list.Add(mb);
                    }
                }
            }
            return list;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        private static void ProcessDestroys()
        {
            List<KeyValuePair<Object, float>> due = destroyQueue.FindAll(e => e.Value <= Time.time + 1e-4f);
            destroyQueue.RemoveAll(e => e.Value <= Time.time + 1e-4f);
            foreach (KeyValuePair<Object, float> e in due)
            {
                DestroyNow(e.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                bool wasActive = go.activeInHierarchy;
                List<GameObject> tree = Subtree(go);
                if (wasActive && !go.isAsset)
                {
                    foreach (GameObject g in tree)
                    {
                        if (!g.activeInHierarchy)
                        {
                            continue;
                        }
                        foreach (Component c in g.components.ToArray())
                        {
                            if (c is MonoBehaviour mb && mb.awoken && mb.enabled && !mb.destroyed)
                            {
                                CallMessage(mb, "OnDisable");
                            }
                        }
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                        {
                            CallMessage(mb, "OnDestroy");
                        }
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                    lock (live)
                    {
                        live.Remove(g);
                    }
                }
                Transform parent = go.transform.parent;
                if (!ReferenceEquals(parent, null))
                {
                    parent.children.Remove(go.transform);
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabled && mb.owner.activeInHierarchy)
                    {
                        CallMessage(mb, "OnDisable");
                    }
                    CallMessage(mb, "OnDestroy");
                }
                comp.destroyed = true;
                comp.owner.components.Remove(comp);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        // ---- messages by name, any visibility, as Unity calls them ----

        internal static MethodInfo FindMethod(Type type, string name, bool hasArg, object arg)
        {
            string key = type.AssemblyQualifiedName + "|" + name + "|" + (hasArg ? (arg == null ? "null" : arg.GetType().FullName) : "-");
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            MethodInfo noArg = null;
            for (Type t = type; t != null && found == null && noArg == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (hasArg && ps.Length == 1 && Accepts(ps[0].ParameterType, arg))
                    {
                        found = m;
                        break;
                    }
                    if (ps.Length == 0 && noArg == null)
                    {
                        noArg = m;
                    }
                }
            }
            if (found == null)
            {
                found = noArg;
            }
            methodCache[key] = found;
            return found;
        }

        private static bool Accepts(Type parameter, object arg)
        {
            if (arg == null)
            {
                return !parameter.IsValueType || Nullable.GetUnderlyingType(parameter) != null;
            }
            return parameter.IsInstanceOfType(arg);
        }

        internal static bool CallMessage(Component target, string name)
        {
            return Invoke(target, FindMethod(target.GetType(), name, false, null), false, null);
        }

        internal static bool CallMessage(Component target, string name, object arg)
        {
            return Invoke(target, FindMethod(target.GetType(), name, true, arg), true, arg);
        }

        private static bool Invoke(Component target, MethodInfo m, bool hasArg, object arg)
        {
            if (m == null)
            {
                return false;
            }
            object result;
            try
            {
                result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return true;
            }
            if (result is IEnumerator routine && target is MonoBehaviour mb)
            {
                Coroutines.Start(mb, routine, m.Name);
            }
            return true;
        }

        internal static void SendMessage(GameObject go, string name, object value, bool hasArg, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in go.activeInHierarchy ? go.components.ToArray() : new Component[0])
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    received |= hasArg ? CallMessage(c, name, value) : CallMessage(c, name);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver!");
            }
        }

        internal static void CallOnAll(string name)
        {
            foreach (GameObject go in Snapshot())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour && c.awoken && !c.destroyed)
                    {
                        CallMessage(c, name);
                    }
                }
            }
        }

        // ---- callbacks posted from other threads run at the start of the next frame ----

        // While the engine runs scripts, SynchronizationContext.Current posts to the start of the next frame.
        private static SynchronizationContext EnterContext()
        {
            if (context == null)
            {
                context = new LoopContext();
            }
            SynchronizationContext outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            return outer;
        }

        private sealed class LoopContext : SynchronizationContext
        {
            private readonly Queue<KeyValuePair<SendOrPostCallback, object>> posted = new Queue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (posted)
                {
                    posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
                }
            }

            internal void Drain()
            {
                while (true)
                {
                    KeyValuePair<SendOrPostCallback, object> item;
                    lock (posted)
                    {
                        if (posted.Count == 0)
                        {
                            return;
                        }
                        item = posted.Dequeue();
                    }
                    try
                    {
                        item.Key(item.Value);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            internal void Clear()
            {
                lock (posted)
                {
                    posted.Clear();
                }
            }
        }
    }
}
