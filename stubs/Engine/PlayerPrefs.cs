// Stand-in for UnityEngine's PlayerPrefs (the engine is not here), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keys with an int, float or string value, read from a JSON file on first use and written
    /// back by Save: {"int":{…},"float":{…},"string":{…}}. The file is env PLAYERPREFS_PATH
    /// (default PlayerPrefs.json in the working directory) or FilePath; setting FilePath drops what
    /// is in memory and reads that file.
    /// </summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Unity keeps preferences in a per-platform store, such as the registry on Windows, while
        /// this stub keeps them in one JSON file that it chooses here.
        /// </summary>
        private static string filePath = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") is string env && env.Length > 0
            ? env : "PlayerPrefs.json";
        private static Dictionary<string, int> ints;
        private static Dictionary<string, float> floats;
        private static Dictionary<string, string> strings;

        public static string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                ints = null;
            }
        }

        private static void Load()
        {
            if (ints != null)
                return;
            ints = new Dictionary<string, int>();
            floats = new Dictionary<string, float>();
            strings = new Dictionary<string, string>();
            if (!File.Exists(filePath))
                return;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(filePath)))
                {
                    JsonElement root = doc.RootElement;
                    if (root.TryGetProperty("int", out JsonElement i))
                        foreach (JsonProperty p in i.EnumerateObject())
                            ints[p.Name] = p.Value.GetInt32();
                    if (root.TryGetProperty("float", out JsonElement f))
                        foreach (JsonProperty p in f.EnumerateObject())
                            floats[p.Name] = p.Value.GetSingle();
                    if (root.TryGetProperty("string", out JsonElement s))
                        foreach (JsonProperty p in s.EnumerateObject())
                            strings[p.Name] = p.Value.GetString();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("PlayerPrefs: cannot read " + filePath + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Only this call writes the file, so values set without a later Save are gone when the
        /// process ends, unlike Unity, which also writes preferences to disk when the application
        /// quits.
        /// </summary>
        public static void Save()
        {
            Load();
            string dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
            Directory.CreateDirectory(dir);
            JsonWriterOptions options = new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (FileStream stream = File.Create(filePath))
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
            {
                writer.WriteStartObject();
                writer.WriteStartObject("int");
                foreach (KeyValuePair<string, int> p in ints)
                    writer.WriteNumber(p.Key, p.Value);
                writer.WriteEndObject();
                writer.WriteStartObject("float");
                foreach (KeyValuePair<string, float> p in floats)
                    writer.WriteNumber(p.Key, p.Value);
                writer.WriteEndObject();
                writer.WriteStartObject("string");
                foreach (KeyValuePair<string, string> p in strings)
                    writer.WriteString(p.Key, p.Value);
                writer.WriteEndObject();
                writer.WriteEndObject();
            }
        }

        public static bool HasKey(string key)
        {
            Load();
            return ints.ContainsKey(key) || floats.ContainsKey(key) || strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Load();
            ints.Remove(key);
            floats.Remove(key);
            strings.Remove(key);
        }

        /// <summary>A key holds one value; setting it with another type replaces it.</summary>
        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            floats[key] = value;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            strings[key] = value;
        }

        /// <summary>The default when the key is missing or holds another type.</summary>
        public static int GetInt(string key, int defaultValue = 0)
        {
            Load();
            return ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            Load();
            return floats.TryGetValue(key, out float value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            Load();
            return strings.TryGetValue(key, out string value) ? value : defaultValue;
        }
    }
}
