// Plain stand-in for the BepInEx IL2CPP loader's plug-in API and for Steam's screenshot library, for running
// the plug-in outside the game. Not their code: the config is a real .cfg file under the game folder, the log
// prints to the console, and the screenshot library is a list that prints what it is given.
using System.Globalization;
using System.Text;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        /// <summary>
        /// Messages go straight to the console here. A BepInEx log source instead passes each
        /// message to its registered log listeners, and those decide where it is written.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        internal override object Clamp(object value) =>
            ((T)value).CompareTo(minValue) < 0 ? minValue : ((T)value).CompareTo(maxValue) > 0 ? maxValue : value;

        public override string ToString() => $"From {minValue} to {maxValue}";
    }

    public sealed class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
    {
        public string Description { get; } = description;
        public AcceptableValueBase? AcceptableValues { get; } = acceptableValues;
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigFile File = null!;
        public string Section { get; internal set; } = "";
        public string Key { get; internal set; } = "";
        internal object Default = null!;
        internal ConfigDescription Description = null!;
        public abstract object BoxedValue { get; set; }

        /// <summary>Sets the value from the text a user wrote; a range clamps it.</summary>
        public void SetSerializedValue(string text) =>
            BoxedValue = Default.GetType().IsEnum ? Enum.Parse(Default.GetType(), text.Trim(), true)
                : Convert.ChangeType(text.Trim(), Default.GetType(), CultureInfo.InvariantCulture);

        internal string Serialized() => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture)!;
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value = default!;

        public T Value
        {
            get => _value;
            set
            {
                // Every set rewrites the whole file here, even when the clamped value equals the
                // current one. BepInEx's setter leaves an equal value alone, and it saves only
                // when SaveOnConfigSet is on.
                _value = Description.AcceptableValues is { } range ? (T)range.Clamp(value!) : value;
                File.Save();
            }
        }

        public override object BoxedValue { get => Value!; set => Value = (T)value; }
    }

    /// <summary>A .cfg file of [Section] headers and Key = Value lines, with # comment lines.</summary>
    public sealed class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new();
        private readonly Dictionary<(string, string), string> _written;

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            _written = Read();
        }

        public string ConfigFilePath { get; }

        public IReadOnlyList<ConfigEntryBase> Entries => _entries;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T> { File = this, Section = section, Key = key, Default = defaultValue!, Description = description };
            // Binding the same section and key a second time adds another entry here, so Save
            // writes that key twice. BepInEx hands back the entry that is already bound.
            _entries.Add(entry);
            entry.Value = defaultValue;
            if (_written.TryGetValue((section, key), out var text))
            {
                try { entry.SetSerializedValue(text); }
                catch (FormatException) { }
                catch (ArgumentException) { }
            }
            return entry;
        }

        private Dictionary<(string, string), string> Read()
        {
            var values = new Dictionary<(string, string), string>();
            if (!System.IO.File.Exists(ConfigFilePath)) return values;
            string section = "";
            foreach (var raw in System.IO.File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is > 0 and var eq) values[(section, line[..eq].Trim())] = line[(eq + 1)..];
            }
            return values;
        }

        internal void Save()
        {
            var text = new StringBuilder();
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                text.Append('[').Append(group.Key).Append("]\n");
                foreach (var e in group)
                {
                    text.Append("\n## ").Append(e.Description.Description).Append('\n');
                    text.Append("# Setting type: ").Append(e.Default.GetType().Name).Append('\n');
                    text.Append("# Default value: ").Append(Convert.ToString(e.Default, CultureInfo.InvariantCulture)).Append('\n');
                    if (e.Description.AcceptableValues != null) text.Append("# Acceptable value range: ").Append(e.Description.AcceptableValues).Append('\n');
                    text.Append(e.Key).Append(" = ").Append(e.Serialized()).Append('\n');
                }
                text.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
            System.IO.File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))!;
            Log = new Logging.ManualLogSource(info.Name);
            // This path is relative to the working directory. BepInEx puts plug-in configs in the
            // config folder under its own root, whatever the current directory is.
            Config = new Configuration.ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public Logging.ManualLogSource Log { get; }
        public Configuration.ConfigFile Config { get; }

        public abstract void Load();
    }
}

namespace Steamworks
{
    public readonly record struct ScreenshotHandle(uint Value)
    {
        public static readonly ScreenshotHandle Invalid = new(0);
    }

    public static class SteamScreenshots
    {
        public static readonly List<string> Library = new();

        /// <summary>Adds the file to the library; a missing file is refused.</summary>
        public static ScreenshotHandle AddScreenshotToLibrary(string pchFilename, string? pchThumbnailFilename, int nWidth, int nHeight)
        {
            if (!File.Exists(pchFilename)) return ScreenshotHandle.Invalid;
            Library.Add(pchFilename);
            Console.WriteLine($"[Steam] screenshot {Library.Count} added: {pchFilename} ({nWidth}x{nHeight})");
            return new ScreenshotHandle((uint)Library.Count);
        }
    }
}
