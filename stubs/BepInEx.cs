// Stand-in for BepInEx 5, the plugin loader: its attributes, BaseUnityPlugin, the
// console log, the cfg file and the Chainloader that puts plugins on one manager object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = new Version(version);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName { get; }

        public BepInProcess(string processName)
        {
            ProcessName = processName;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class Paths
    {
        // The game's folder; the host starts in it.
        public static string GameRootPath { get; set; } = Directory.GetCurrentDirectory();
        public static string ConfigPath { get { return Path.Combine(GameRootPath, "BepInEx", "config"); } }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }

        // Every [BepInPlugin] class of the assembly goes on the one manager object.
        public static void LoadPlugins(Assembly assembly)
        {
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            }
            // Unlike the BepInEx Chainloader, this takes the types of one given assembly and
            // ignores BepInProcess filters.
            foreach (var type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t)))
            {
                var metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
                if (metadata == null) continue;
                var info = new PluginInfo { Metadata = metadata };
                // A second plugin with the same GUID replaces the first entry here and is still
                // added; BepInEx skips the duplicate.
                PluginInfos[metadata.GUID] = info;
                info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(type);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }

        // Hidden, as in BepInEx's default console.
        public void LogDebug(object data) { }

        void Write(string level, object data)
        {
            Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName.PadLeft(10) + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string _path;
        readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        readonly Dictionary<string, string> _read = new Dictionary<string, string>();

        /// <summary>
        /// saveOnInit is ignored here. BepInEx writes a missing file at once when it is true, while
        /// this stub first writes on Bind.
        /// </summary>
        public ConfigFile(string path, bool saveOnInit)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = string.Empty;
            foreach (var raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) _read[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// Binding the same section and key twice makes a second entry, and both are written.
        /// BepInEx returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            string text;
            if (_read.TryGetValue(section + "." + key, out text)) entry.Parse(text);
            _entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            var sb = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                sb.Append('[').Append(section.Key).AppendLine("]").AppendLine();
                foreach (var e in section)
                    sb.AppendLine("## " + e.Description).AppendLine(e.Key + " = " + e.Text).AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, sb.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile _file;
        T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T value, string description)
        {
            _file = file;
            Section = section;
            Key = key;
            Description = description;
            _value = value;
        }

        public T Value
        {
            get { return _value; }
            set { _value = value; _file.Save(); }
        }

        internal override string Text
        {
            get { return _value is bool ? _value.ToString().ToLowerInvariant() : Convert.ToString(_value, CultureInfo.InvariantCulture); }
        }

        // A value that does not parse leaves the default.
        internal void Parse(string text)
        {
            try
            {
                _value = typeof(T).IsEnum
                    ? (T)Enum.Parse(typeof(T), text, true)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception) { }
        }
    }
}
