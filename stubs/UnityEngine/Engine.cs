// Stand-in for the Unity engine, which cannot be had here: Application, Time, Debug, Input, Screen, SystemInfo,
// Resources, Physics, the attributes and the enums the scripts use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public static class Application
    {
        public static RuntimePlatform platform { get { return EngineLoop.Platform; } }
        /// <summary>
        /// Nothing in this stub reads it: frames are always paced at EngineLoop.FramesPerSecond,
        /// whereas Unity tries to render at the rate set here.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        public static string loadedLevelName { get; internal set; } = "";

        // Takes effect at the end of the current frame.
        public static void LoadLevel(string name)
        {
            EngineLoop.RequestLevel(name);
        }

        public static void OpenURL(string url)
        {
            // Only logs the URL, whereas Unity opens it in the system browser.
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void ExternalCall(string functionName, params object[] args)
        {
            // Only logs the call, whereas Unity invokes the named JavaScript function in the page
            // hosting the web player.
            Debug.Log("Application.ExternalCall: " + functionName + "(" + string.Join(", ", args) + ")");
        }

        // OnApplicationQuit to every behaviour, then the host's hook.
        public static void Quit()
        {
            // Runs for every Platform value, the editor ones included, whereas Unity ignores Quit
            // in the editor.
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
            loadedLevelName = "";
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
        }
    }

    public enum LogType
    {
        Error = 0,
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

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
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
        private static readonly HashSet<string> releaseAfterFrame = new HashSet<string>();
        private static readonly List<KeyValuePair<string, int>> pending = new List<KeyValuePair<string, int>>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private const int Press = 0;
        private const int Hold = 1;
        private const int Release = 2;

        /// <summary>
        /// Never set, so it keeps its type's default value, whereas Unity reports the pointer
        /// position in pixels.
        /// </summary>
        public static Vector3 mousePosition { get; }

        public static bool GetKeyDown(string name)
        {
            return down.Contains(Key(name));
        }

        public static bool GetKey(string name)
        {
            return held.Contains(Key(name));
        }

        public static float GetAxis(string axisName)
        {
            float v;
            lock (axes)
            {
                // An axis the host never set reads 0 here, whereas Unity throws an
                // ArgumentException for an axis not set up in its input manager.
                return axes.TryGetValue(axisName, out v) ? v : 0f;
            }
        }

        public static float GetAxisRaw(string axisName)
        {
            // Gives the same value as GetAxis, whereas in Unity GetAxis applies smoothing that
            // GetAxisRaw skips.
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
            foreach (string k in releaseAfterFrame)
            {
                held.Remove(k);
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
                    held.Remove(a.Key);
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
            releaseAfterFrame.Clear();
            lock (pending)
            {
                pending.Clear();
            }
            lock (axes)
            {
                axes.Clear();
            }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720, whereas Unity reports the current window or screen size.
        /// </summary>
        public static int width { get; } = 1280;
        public static int height { get; } = 720;
        public static int sleepTimeout { get; set; } = -2;
    }

    public static class SystemInfo
    {
        public static string deviceName { get { return Environment.MachineName; } }
    }

    public class AsyncOperation : YieldInstruction
    {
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

        public static AsyncOperation UnloadUnusedAssets()
        {
            EngineLoop.UnloadUnused();
            return new AsyncOperation();
        }
    }

    public struct Ray
    {
        /// <summary>
        /// Origin and direction are dropped, whereas Unity's Ray stores them, with the direction
        /// normalized.
        /// </summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
    }

    // No physics here: a ray never hits anything.
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }
}
