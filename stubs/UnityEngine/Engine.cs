// Stand-in for the Unity engine, which cannot be had here: Application, Time, Debug, Input, Screen, SystemInfo,
// Resources, Physics, the attributes and the enums the scripts use.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        WebGLPlayer = 17
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
            m_Type2 = requiredComponent3;
        }
    }

    public static class Application
    {
        public static RuntimePlatform platform { get { return EngineLoop.Platform; } }
        public static bool isEditor { get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static string loadedLevelName { get; internal set; } = "";
        public static int loadedLevel { get; internal set; } = -1;

        // Takes effect at the end of the current frame.
        public static void LoadLevel(string name)
        {
            EngineLoop.RequestLevel(name);
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void ExternalCall(string functionName, params object[] args)
        {
            Debug.Log("Application.ExternalCall: " + functionName + "(" + string.Join(", ", args) + ")");
        }

        // OnApplicationQuit to every behaviour, then the host's hook.
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            if (EngineLoop.QuitRequested)
            {
                return;
            }
            EngineLoop.QuitRequested = true;
            EngineLoop.CallOnAll("OnApplicationQuit");
            Action hook = EngineLoop.QuitHook;
            if (hook != null)
            {
                hook();
            }
        }

        internal static void Reset()
        {
            targetFrameRate = -1;
            runInBackground = false;
            loadedLevelName = "";
            loadedLevel = -1;
        }
    }

    public static class Time
    {
        private static Stopwatch sinceStart = Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)sinceStart.Elapsed.TotalSeconds; } }
        public static float timeSinceLevelLoad { get { return time; } }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            sinceStart = Stopwatch.StartNew();
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception);
        }

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            switch (type)
            {
                case LogType.Warning:
                    text = "Warning: " + text;
                    break;
                case LogType.Error:
                    text = "Error: " + text;
                    break;
                case LogType.Exception:
                    text = "Exception: " + text;
                    break;
            }
            Console.Out.WriteLine(text);
            Console.Out.Flush();
        }
    }

    // Keys by Unity's names ("escape", "space", "a", "mouse 0"), driven by the host.
    public static class Input
    {
        private static readonly HashSet<string> held = new HashSet<string>();
        private static readonly HashSet<string> down = new HashSet<string>();
        private static readonly HashSet<string> up = new HashSet<string>();
        private static readonly HashSet<string> releaseAfterFrame = new HashSet<string>();
        private static readonly List<KeyValuePair<string, int>> pending = new List<KeyValuePair<string, int>>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private const int Press = 0;
        private const int Hold = 1;
        private const int Release = 2;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKeyDown(string name)
        {
            return down.Contains(Key(name));
        }

        public static bool GetKey(string name)
        {
            return held.Contains(Key(name));
        }

        public static bool GetKeyUp(string name)
        {
            return up.Contains(Key(name));
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown("mouse " + button);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey("mouse " + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp("mouse " + button);
        }

        public static float GetAxis(string axisName)
        {
            float v;
            lock (axes)
            {
                return axes.TryGetValue(axisName, out v) ? v : 0f;
            }
        }

        public static float GetAxisRaw(string axisName)
        {
            return GetAxis(axisName);
        }

        // ---- host side: each takes effect at the start of the next frame ----

        /// <summary>Down for the next frame, up in the one after.</summary>
        public static void PressKey(string name)
        {
            Queue(name, Press);
        }

        /// <summary>Held from the next frame until ReleaseKey.</summary>
        public static void HoldKey(string name)
        {
            Queue(name, Hold);
        }

        public static void ReleaseKey(string name)
        {
            Queue(name, Release);
        }

        public static void HoldMouseButton(int button)
        {
            HoldKey("mouse " + button);
        }

        public static void ReleaseMouseButton(int button)
        {
            ReleaseKey("mouse " + button);
        }

        public static void SetAxis(string axisName, float value)
        {
            lock (axes)
            {
                axes[axisName] = value;
            }
        }

        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        private static string Key(string name)
        {
            return (name ?? "").Trim().ToLowerInvariant();
        }

        private static void Queue(string name, int action)
        {
            lock (pending)
            {
                pending.Add(new KeyValuePair<string, int>(Key(name), action));
            }
        }

        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            foreach (string k in releaseAfterFrame)
            {
                held.Remove(k);
                up.Add(k);
            }
            releaseAfterFrame.Clear();
            KeyValuePair<string, int>[] actions;
            lock (pending)
            {
                actions = pending.ToArray();
                pending.Clear();
            }
            foreach (KeyValuePair<string, int> a in actions)
            {
                if (a.Value == Release)
                {
                    if (held.Remove(a.Key))
                    {
                        up.Add(a.Key);
                    }
                    continue;
                }
                if (held.Add(a.Key))
                {
                    down.Add(a.Key);
                }
                if (a.Value == Press)
                {
                    releaseAfterFrame.Add(a.Key);
                }
            }
        }

        internal static void Reset()
        {
            held.Clear();
            down.Clear();
            up.Clear();
            releaseAfterFrame.Clear();
            lock (pending)
            {
                pending.Clear();
            }
            lock (axes)
            {
                axes.Clear();
            }
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = -2;
        public static float dpi { get { return 96f; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get { return "PC"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                uint h = 2166136261;
                foreach (char c in Environment.MachineName + "/" + Environment.UserName)
                {
                    h = (h ^ c) * 16777619;
                }
                return h.ToString("x8");
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
    }

    public static class Resources
    {
        // A prefab from the host's table (the template, not a live object), or null.
        public static Object Load(string path)
        {
            return EngineLoop.LoadPrefab(path);
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            GameObject template = EngineLoop.LoadPrefab(path);
            if (template == null)
            {
                return null;
            }
            if (systemTypeInstance.IsInstanceOfType(template))
            {
                return template;
            }
            if (typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                return template.FindComponent(systemTypeInstance);
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            EngineLoop.UnloadUnused();
            return new AsyncOperation();
        }
    }

    public struct Ray
    {
        private Vector3 rayOrigin;
        private Vector3 rayDirection;

        public Ray(Vector3 origin, Vector3 direction)
        {
            rayOrigin = origin;
            rayDirection = direction.normalized;
        }

        public Vector3 origin
        {
            get { return rayOrigin; }
            set { rayOrigin = value; }
        }

        public Vector3 direction
        {
            get { return rayDirection; }
            set { rayDirection = value.normalized; }
        }

        public Vector3 GetPoint(float distance)
        {
            return rayOrigin + rayDirection * distance;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    // No physics here: a ray never hits anything.
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity);
        }

        public static bool Raycast(Ray ray, float maxDistance)
        {
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }
}
