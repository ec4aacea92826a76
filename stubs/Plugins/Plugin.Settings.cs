// Stand-in for the Plugin.Settings package (Xam.Plugins.Settings): CrossSettings.Current with the
// GetValueOrDefault / AddOrUpdateValue overloads the app calls (int, bool, string). The store is a
// JSON file, <LocalApplicationData>/MobileApp/settings.json, read at first use and written on each
// change, so settings survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// The plugin's interface also has overloads for long, double, float, decimal, DateTime and
    /// Guid, and methods such as Remove, Clear and Contains; only int, bool and string reads and
    /// writes exist in this stub.
    /// </summary>
    public interface ISettings
    {
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> implementation = new Lazy<ISettings>(() => new FileSettings());

        public static ISettings Current
        {
            get { return implementation.Value; }
        }
    }

    /// <summary>
    /// One JSON object per file: the default file is settings.json; a named file (the plugin's
    /// fileName argument) is &lt;fileName&gt;.json beside it.
    /// </summary>
    class FileSettings : ISettings
    {
        readonly object gate = new object();
        readonly Dictionary<string, JObject> files = new Dictionary<string, JObject>();

        static string FolderPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "MobileApp"); }
        }

        static string FilePath(string fileName)
        {
            return Path.Combine(FolderPath, (string.IsNullOrEmpty(fileName) ? "settings" : fileName) + ".json");
        }

        JObject Load(string fileName)
        {
            string path = FilePath(fileName);
            JObject values;
            if (!files.TryGetValue(path, out values))
            {
                values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                files[path] = values;
            }
            return values;
        }

        T Get<T>(string key, T defaultValue, string fileName)
        {
            lock (gate)
            {
                JToken token;
                if (Load(fileName).TryGetValue(key, out token) && token.Type != JTokenType.Null)
                {
                    return token.ToObject<T>();
                }
                return defaultValue;
            }
        }

        bool Set<T>(string key, T value, string fileName)
        {
            lock (gate)
            {
                JObject values = Load(fileName);
                values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Directory.CreateDirectory(FolderPath);
                File.WriteAllText(FilePath(fileName), values.ToString(Formatting.Indented));
                return true;
            }
        }

        public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
        {
            return Get(key, defaultValue, fileName);
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
        {
            return Get(key, defaultValue, fileName);
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return Get(key, defaultValue, fileName);
        }

        public bool AddOrUpdateValue(string key, int value, string fileName = null)
        {
            return Set(key, value, fileName);
        }

        public bool AddOrUpdateValue(string key, bool value, string fileName = null)
        {
            return Set(key, value, fileName);
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            return Set(key, value, fileName);
        }
    }
}
