// Stand-in for UnityEngine.PlayerPrefs: kept in PlayerPrefs.txt under Application.persistentDataPath, written on each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? string.Empty);

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        // One line per key: kind (i, f, s), key and value, base64 for key and string value.
        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var pair in Values)
            {
                string kind = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string value = pair.Value is string s
                    ? Encode(s)
                    : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                sb.Append(kind).Append(' ').Append(Encode(pair.Key)).Append(' ').Append(value).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, sb.ToString());
        }

        // Forgets the cache; the file is read again on next use (new path or engine reset).
        internal static void Unload() => s_Values = null;

        /// <summary>
        /// Unity keeps set and deleted values in memory until Save is called or the application
        /// quits; here every set writes the whole file straight away.
        /// </summary>
        private static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return s_Values;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var parts = line.Split(' ');
                    if (parts.Length != 3) continue;
                    string key = Decode(parts[1]);
                    switch (parts[0])
                    {
                        case "i": s_Values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture); break;
                        case "f": s_Values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture); break;
                        default: s_Values[key] = Decode(parts[2]); break;
                    }
                }
                return s_Values;
            }
        }

        private static string Encode(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        private static string Decode(string s) => Encoding.UTF8.GetString(Convert.FromBase64String(s));
    }
}
