// Stand-in for the Unity engine (UnityEngine): Debug, Application, SystemInfo, Screen and PlayerPrefs
// (kept in a file under Application.persistentDataPath). Not the real engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        Android = 11
    }

    // Log/LogWarning/LogError write to stderr.
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(null, message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        public static void LogException(Exception exception)
        {
            Write("Exception: ", exception);
        }

        private static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture);
            Console.Error.WriteLine(prefix == null ? text : prefix + text);
        }
    }

    public static class Application
    {
        private static string s_Root;

        // A device build (not an editor), so the game's editor-only paths stay off.
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        public static bool runInBackground { get; set; }

        // The game's servers are stand-ins inside this process, so they are always reachable.
        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        // The repo root: env GAME_ROOT, else the first folder above the program (or the working folder) that
        // holds Resources/ and Match3.slnx.
        internal static string RootPath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("GAME_ROOT");
                if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
                if (s_Root != null) return s_Root;
                // From the program's folder, else (a build elsewhere) from the working folder.
                s_Root = FindRoot(AppContext.BaseDirectory) ?? FindRoot(Directory.GetCurrentDirectory())
                    ?? Directory.GetCurrentDirectory();
                return s_Root;
            }
        }

        private static string FindRoot(string dir)
        {
            while (!string.IsNullOrEmpty(dir))
            {
                if (Directory.Exists(Path.Combine(dir, "Resources")) && File.Exists(Path.Combine(dir, "Match3.slnx")))
                {
                    return dir;
                }
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return null;
        }

        // env GAME_DATA_DIR, else <repo root>/.gamedata; created on demand.
        public static string persistentDataPath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                string path = !string.IsNullOrEmpty(env) ? Path.GetFullPath(env) : Path.Combine(RootPath, ".gamedata");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// This stub returns the repo root for every build, whereas Unity gives the game data
        /// folder (the Assets folder in the editor).
        /// </summary>
        public static string dataPath
        {
            get { return RootPath; }
        }

        /// <summary>
        /// This stub returns the repo's Resources folder, whereas Unity points at the project's
        /// StreamingAssets folder.
        /// </summary>
        public static string streamingAssetsPath
        {
            get { return Path.Combine(RootPath, "Resources"); }
        }

        // No browser here: the address is logged.
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
        }
    }

    public static class SystemInfo
    {
        // A stable id kept in a file under persistentDataPath.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device_id.txt");
                if (File.Exists(file))
                {
                    string id = File.ReadAllText(file).Trim();
                    if (id.Length > 0) return id;
                }
                string created = Guid.NewGuid().ToString("N");
                File.WriteAllText(file, created);
                return created;
            }
        }

        public static int graphicsShaderLevel
        {
            // This stub always returns 30, whereas Unity reports the shader level of the device's
            // graphics hardware.
            get { return 30; }
        }

        // Megabytes.
        public static int systemMemorySize
        {
            // This stub always returns 2048, whereas Unity reports the device's actual memory.
            get { return 2048; }
        }

    }

    /// <summary>
    /// The size is fixed at 640 by 1136 whatever the host display, whereas Unity reports the
    /// current screen or window resolution.
    /// </summary>
    public static class Screen
    {
        public static int width
        {
            get { return 640; }
        }

        public static int height
        {
            get { return 1136; }
        }
    }

    // Kept in <persistentDataPath>/playerprefs.json; read lazily, written on Save(), at the end of each
    // EngineLoop.Frame when changed, and on EngineLoop.Quit.
    public static class PlayerPrefs
    {
        private class Entry
        {
            public string Type;
            public string Value;
        }

        private static Dictionary<string, Entry> s_Data;
        private static bool s_Dirty;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
        }

        private static Dictionary<string, Entry> Data
        {
            get
            {
                if (s_Data == null) Load();
                return s_Data;
            }
        }

        private static void Load()
        {
            s_Data = new Dictionary<string, Entry>();
            s_Dirty = false;
            string file = FilePath;
            if (!File.Exists(file)) return;
            var raw = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file));
            if (raw == null) return;
            foreach (var kv in raw)
            {
                if (kv.Value == null || kv.Value.Length != 2) continue;
                s_Data[kv.Key] = new Entry { Type = kv.Value[0], Value = kv.Value[1] };
            }
        }

        internal static void DropCache()
        {
            s_Data = null;
            s_Dirty = false;
        }

        internal static void FlushIfDirty()
        {
            if (s_Dirty) Save();
        }

        public static void Save()
        {
            if (s_Data == null) return;
            var raw = new SortedDictionary<string, string[]>(StringComparer.Ordinal);
            foreach (var kv in s_Data)
            {
                raw[kv.Key] = new[] { kv.Value.Type, kv.Value.Value };
            }
            string file = FilePath;
            string tmp = file + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(raw, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, file, true);
            s_Dirty = false;
        }

        private static void Set(string key, string type, string value)
        {
            Data[key] = new Entry { Type = type, Value = value };
            s_Dirty = true;
        }

        private static string Get(string key, string type)
        {
            Entry e;
            if (key != null && Data.TryGetValue(key, out e) && e.Type == type) return e.Value;
            return null;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, "int");
            return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string v = Get(key, "float");
            return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, "string", value ?? "");
        }

        public static string GetString(string key, string defaultValue)
        {
            string v = Get(key, "string");
            return v ?? defaultValue;
        }

        public static bool HasKey(string key)
        {
            return key != null && Data.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (key != null && Data.Remove(key)) s_Dirty = true;
        }

        public static void DeleteAll()
        {
            Data.Clear();
            s_Dirty = true;
        }
    }
}
