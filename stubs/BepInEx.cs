// Stand-in for BepInEx, the plug-in loader: the plug-in attribute and the base class that it creates.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute {
    public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

    public string Name { get; }
}

public class PluginInfo {
    public string Location;
}

public class BaseUnityPlugin : MonoBehaviour {
    public PluginInfo Info { get; }
    protected ManualLogSource Logger { get; }

    protected BaseUnityPlugin() {
        Info = new PluginInfo { Location = GetType().Assembly.Location };
        Logger = Logging.Logger.CreateLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
    }
}
