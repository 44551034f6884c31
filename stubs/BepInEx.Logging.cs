// Stand-in for BepInEx's logging: named log sources that write to the console.
using System;

namespace BepInEx.Logging;

public static class Logger {
    public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
}

public class ManualLogSource {
    private readonly string sourceName;

    public ManualLogSource(string sourceName) => this.sourceName = sourceName;

    public void LogInfo(object data) => Log("Info", data);
    public void LogMessage(object data) => Log("Message", data);
    public void LogError(object data) => Log("Error", data);

    /// <summary>
    /// Prints straight to the console; BepInEx routes entries through listeners instead.
    /// </summary>
    private void Log(string level, object data) => Console.WriteLine($"[{level}: {sourceName}] {data}");
}
