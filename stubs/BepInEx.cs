// Stand-in for the parts of BepInEx, the plug-in loader, that the plug-in calls.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID;
        public string Name;
        public string Version;

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        protected Logging.ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName;

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogMessage(object data)
        {
            // Writes straight to the console, unlike BepInEx, which hands each message to its
            // registered log listeners.
            Console.WriteLine("[Message:" + SourceName + "] " + data);
        }
    }
}
