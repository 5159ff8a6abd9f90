// Stand-in for the mod loader (BepInEx): the plugin base class and its attributes, config entries
// held to their acceptable range, and a log that prints to the console.
using System;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // The log takes its source name from the plugin's attribute.
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);

        public ConfigFile Config { get; } = new();

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string sourceName) => _source = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_source}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{_source}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{_source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    // The entries live in memory; the loader would keep them in the plugin's .cfg file.
    public class ConfigFile
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            new(defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) => AcceptableValues = acceptableValues;

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min, _max;

        public AcceptableValueRange(T minValue, T maxValue) => (_min, _max) = (minValue, maxValue);

        public override object Clamp(object value) =>
            _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;
    }

    // A value set outside the acceptable range is clamped into it.
    public class ConfigEntry<T>
    {
        private readonly ConfigDescription _description;
        private T _value;

        internal ConfigEntry(T defaultValue, ConfigDescription description)
        {
            _description = description;
            Value = defaultValue;
        }

        public T Value
        {
            get => _value;
            set => _value = _description?.AcceptableValues is { } range ? (T)range.Clamp(value) : value;
        }
    }
}
