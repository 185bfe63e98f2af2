// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file so values outlast a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps values in memory, loaded from a JSON file in Folder() on first use, and writes them to
    /// disk only when Save is called. Unlike Unity, nothing is written on quit, so values set but
    /// not saved are lost when the program ends. Only ints and strings are stored, with no floats.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.json";

        private static Dictionary<string, object> _values;
        private static string _file;

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values().TryGetValue(key, out object value) && value is int number ? number : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values()[key] = value;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values().TryGetValue(key, out object value) && value is string text ? text : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values()[key] = value ?? "";
        }

        public static bool HasKey(string key)
        {
            return Values().ContainsKey(key);
        }

        /// <summary>Writes every value to the file (the folder chosen when the values were loaded).</summary>
        public static void Save()
        {
            Dictionary<string, object> values = Values();
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, object> pair in values)
                    {
                        writer.WriteStartObject(pair.Key);
                        if (pair.Value is int number)
                        {
                            writer.WriteString("type", "int");
                            writer.WriteNumber("value", number);
                        }
                        else
                        {
                            writer.WriteString("type", "string");
                            writer.WriteString("value", (string)pair.Value);
                        }
                        writer.WriteEndObject();
                    }
                    writer.WriteEndObject();
                }

                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                string temporary = _file + ".tmp";
                File.WriteAllBytes(temporary, stream.ToArray());
                File.Move(temporary, _file, true);
            }
        }

        /// <summary>
        /// Stand-in only: drops the values in memory and reads the file again, from the folder
        /// UNITY_PLAYERPREFS_DIR names now (a restart of the program, as far as PlayerPrefs can tell).
        /// </summary>
        public static void Reload()
        {
            _values = null;
            _file = null;
        }

        /// <summary>The folder the stand-in keeps its files in: UNITY_PLAYERPREFS_DIR, else one under the user's data folder.</summary>
        internal static string Folder()
        {
            string folder = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                folder = Path.Combine(string.IsNullOrEmpty(data) ? Path.GetTempPath() : data, "slingshot-standin");
            }
            return Path.GetFullPath(folder);
        }

        private static Dictionary<string, object> Values()
        {
            if (_values == null)
            {
                _file = Path.Combine(Folder(), FileName);
                _values = Load(_file);
            }
            return _values;
        }

        private static Dictionary<string, object> Load(string file)
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(file))
            {
                return values;
            }

            try
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
                {
                    foreach (JsonProperty entry in document.RootElement.EnumerateObject())
                    {
                        JsonElement value = entry.Value.GetProperty("value");
                        if (entry.Value.GetProperty("type").GetString() == "int")
                        {
                            values[entry.Name] = value.GetInt32();
                        }
                        else
                        {
                            values[entry.Name] = value.GetString();
                        }
                    }
                }
            }
            catch (Exception exception) when (exception is JsonException || exception is InvalidOperationException || exception is KeyNotFoundException || exception is FormatException)
            {
                Console.Error.WriteLine($"PlayerPrefs: ignoring unreadable file {file}: {exception.Message}");
                values.Clear();
            }
            return values;
        }
    }
}
