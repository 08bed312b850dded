// Stand-in for UnityEngine.PlayerPrefs, kept in a JSON file, written for the .NET build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Int { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Float { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> String { get; set; } = new Dictionary<string, string>();
        }

        static readonly object gate = new object();
        static string path;
        static Store store;
        static readonly JsonSerializerOptions json = new JsonSerializerOptions { WriteIndented = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

        // Stand-in setting: the file the prefs live in (TRAILS_PLAYERPREFS, else PlayerPrefs.json in the working directory). Setting it reloads.
        public static string filePath
        {
            get { lock (gate) return path ??= Environment.GetEnvironmentVariable("TRAILS_PLAYERPREFS") is string env && env.Length > 0 ? env : Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.json"); }
            set { lock (gate) { path = value; store = null; } }
        }

        internal static void ResetState() { lock (gate) store = null; }

        static Store Data
        {
            get
            {
                if (store != null) return store;
                var file = filePath;
                store = new Store();
                try
                {
                    if (File.Exists(file))
                        store = JsonSerializer.Deserialize<Store>(File.ReadAllText(file), json) ?? new Store();
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + file + ": " + e.Message); store = new Store(); }
                store.Int ??= new Dictionary<string, int>();
                store.Float ??= new Dictionary<string, float>();
                store.String ??= new Dictionary<string, string>();
                return store;
            }
        }

        static void Write()
        {
            var file = filePath;
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(file));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                var temp = file + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(store, json));
                File.Move(temp, file, true);
            }
            catch (Exception e) { throw new PlayerPrefsException("Could not save PlayerPrefs to " + file + ": " + e.Message); }
        }

        static void Remove(Store s, string key) { s.Int.Remove(key); s.Float.Remove(key); s.String.Remove(key); }

        /// <summary>
        /// In this stub, each set, DeleteKey and DeleteAll rewrites the whole file at once. Unity
        /// keeps changes in memory and writes them on Save or when the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { lock (gate) { var s = Data; Remove(s, key); s.Int[key] = value; Write(); } }
        public static void SetFloat(string key, float value) { lock (gate) { var s = Data; Remove(s, key); s.Float[key] = value; Write(); } }
        public static void SetString(string key, string value) { lock (gate) { var s = Data; Remove(s, key); s.String[key] = value ?? ""; Write(); } }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (gate) return Data.Int.TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) { lock (gate) return Data.Float.TryGetValue(key, out var v) ? v : defaultValue; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (gate) return Data.String.TryGetValue(key, out var v) ? v : defaultValue; }

        public static bool HasKey(string key) { lock (gate) { var s = Data; return s.Int.ContainsKey(key) || s.Float.ContainsKey(key) || s.String.ContainsKey(key); } }
        public static void DeleteKey(string key) { lock (gate) { Remove(Data, key); Write(); } }
        public static void DeleteAll() { lock (gate) { var s = Data; s.Int.Clear(); s.Float.Clear(); s.String.Clear(); Write(); } }
        public static void Save() { lock (gate) { if (store != null) Write(); } }
    }
}
