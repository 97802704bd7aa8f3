// Stand-in for BepInEx, the mod loader: the plugin's base class, its attribute and its logger,
// which writes to the console.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute {
        public BepInPlugin(string GUID, string Name, string Version) { this.Name = Name; }

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour {
        protected BaseUnityPlugin() { Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name); }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging {
    public sealed class ManualLogSource {
        private readonly string source;

        public ManualLogSource(string sourceName) { source = sourceName; }

        public void LogWarning(object data) { Console.WriteLine($"[Warning:{source}] {data}"); }
    }
}
