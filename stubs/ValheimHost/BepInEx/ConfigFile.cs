// Stand-in for BepInEx's configuration: ConfigFile, ConfigEntry, ConfigDescription and
// AcceptableValueRange. Works for real: reads a saved file, binds, clamps, raises SettingChanged
// and saves every bound entry. Values are bool, int, float or string, in the invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string section, string key), string> _saved = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string section, string key), ConfigEntryBase> _entries = new Dictionary<(string, string), ConfigEntryBase>();

        /// Reads "[Section]" headers and "Key = Value" lines of an existing file; "#" starts a comment.
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            string section = "";
            foreach (string raw in File.Exists(configPath) ? File.ReadAllLines(configPath) : new string[0])
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    _saved[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
            if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        /// Raised after any bound entry's value changes.
        public event EventHandler SettingChanged;

        /// The bound entry, or null.
        public ConfigEntryBase this[string section, string key] => _entries.TryGetValue((section, key), out ConfigEntryBase entry) ? entry : null;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// The saved value where the file has one, else the default; clamped; then the file is saved.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            if (_entries.TryGetValue((section, key), out ConfigEntryBase bound))
            {
                return (ConfigEntry<T>)bound;
            }
            T value = _saved.TryGetValue((section, key), out string saved) ? (T)ConfigEntryBase.Parse(saved, typeof(T)) : defaultValue;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, value, configDescription);
            _entries[(section, key)] = entry;
            Save();
            return entry;
        }

        public void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.Values.OrderBy(e => e.Section, StringComparer.Ordinal).GroupBy(e => e.Section))
            {
                text.Append('[').Append(section.Key).AppendLine("]").AppendLine();
                foreach (ConfigEntryBase entry in section)
                {
                    text.AppendLine("## " + entry.Description.Description)
                        .AppendLine("# Setting type: " + entry.SettingType.Name)
                        .AppendLine("# Default value: " + ConfigEntryBase.Serialize(entry.DefaultValue));
                    if (entry.Description.AcceptableValues != null)
                    {
                        text.AppendLine("# " + entry.Description.AcceptableValues);
                    }
                    text.AppendLine($"{entry.Key} = {entry.GetSerializedValue()}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            SettingChanged?.Invoke(entry, EventArgs.Empty);
            Save();
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }

        public string Section { get; }

        public string Key { get; }

        public Type SettingType { get; }

        public object DefaultValue { get; }

        public ConfigDescription Description { get; }

        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => Serialize(BoxedValue);

        /// Parses the text as the entry's type, as the configuration manager does with a typed value.
        public void SetSerializedValue(string value) => BoxedValue = Parse(value, SettingType);

        /// <summary>
        /// Only types that Convert.ChangeType handles parse in this stub. BepInEx's own type
        /// converter also reads enums and other types.
        /// </summary>
        internal static object Parse(string value, Type type) => type == typeof(string) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

        internal static string Serialize(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, T value, ConfigDescription description)
            : base(configFile, section, key, typeof(T), defaultValue, description)
        {
            _value = Clamp(value);
        }

        /// Raised after this entry's value changes, before the file's SettingChanged.
        public event EventHandler SettingChanged;

        /// Clamped by the entry's acceptable values; a change raises SettingChanged and saves.
        public T Value
        {
            get => _value;
            set
            {
                T clamped = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(clamped, _value))
                {
                    return;
                }
                _value = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        private T Clamp(T value) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
    }

    public class ConfigDescription
    {
        /// <summary>
        /// The tags are ignored here, while BepInEx keeps them on the description's Tags.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            T typed = (T)value;
            return typed.CompareTo(MinValue) < 0 ? MinValue : typed.CompareTo(MaxValue) > 0 ? MaxValue : typed;
        }

        public override string ToString() => $"Acceptable value range: From {ConfigEntryBase.Serialize(MinValue)} to {ConfigEntryBase.Serialize(MaxValue)}";
    }
}
