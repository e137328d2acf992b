// Stand-in for the Unity engine, which cannot be had here: PlayerPrefs, kept in a file (JSON) whose path the host sets
// (EngineLoop.PrefsPath). Every change is written at once, so a restart finds it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Holds every key as a kind and a value in a dictionary read lazily from the file at FilePath;
    /// an unreadable file gives a warning and empty prefs. Each Set rewrites the whole file through
    /// a .tmp file that is then moved over it. Assigning FilePath drops the dictionary, so the next
    /// call reads the file again.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string DefaultPath = "PlayerPrefs.prefs";
        private static readonly object gate = new object();
        private static string filePath = DefaultPath;
        // key -> [kind ("int", "string"), value]
        private static Dictionary<string, string[]> entries;

        internal static string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                lock (gate)
                {
                    filePath = value;
                    entries = null;
                }
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetString(string key, string value)
        {
            Set(key, "string", value ?? "");
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, "int");
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, "string") ?? defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (gate)
            {
                return Entries().ContainsKey(key);
            }
        }

        internal static void Reset()
        {
            FilePath = DefaultPath;
        }

        private static void Set(string key, string kind, string value)
        {
            lock (gate)
            {
                Entries()[key] = new[] { kind, value };
                Write();
            }
        }

        private static string Get(string key, string kind)
        {
            lock (gate)
            {
                string[] e;
                return Entries().TryGetValue(key, out e) && e[0] == kind ? e[1] : null;
            }
        }

        private static Dictionary<string, string[]> Entries()
        {
            if (entries == null)
            {
                entries = new Dictionary<string, string[]>();
                if (File.Exists(filePath))
                {
                    try
                    {
                        entries = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(filePath)) ?? entries;
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs: cannot read " + filePath + ": " + e.Message);
                    }
                }
            }
            return entries;
        }

        private static void Write()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
            Directory.CreateDirectory(dir);
            string temp = filePath + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(Entries(), new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, filePath, true);
        }
    }
}
