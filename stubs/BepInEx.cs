// Stand-in for BepInEx, the plug-in loader, which can't be had here: the plug-in attribute, the base class
// and its configuration, changed through the indexer as a configuration manager does. Nothing is saved.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly Dictionary<(string, string), ConfigEntryBase> _entries = new Dictionary<(string, string), ConfigEntryBase>();

        public event EventHandler SettingChanged;

        public ConfigEntryBase this[string section, string key] => _entries[(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!_entries.TryGetValue((section, key), out ConfigEntryBase entry))
                _entries[(section, key)] = entry = new ConfigEntry<T>(this, defaultValue);
            return (ConfigEntry<T>)entry;
        }

        internal void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    public class ConfigEntryBase
    {
        readonly ConfigFile _file;
        object _value;

        internal ConfigEntryBase(ConfigFile file, object value)
        {
            _file = file;
            _value = value;
        }

        // A change of value tells the file, which raises SettingChanged.
        public object BoxedValue
        {
            get => _value;
            set
            {
                _value = value;
                _file.OnSettingChanged();
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(ConfigFile file, T value) : base(file, value)
        {
        }

        public T Value => (T)BoxedValue;
    }
}
