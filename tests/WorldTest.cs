using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using SpawnTracker;
using UnityEngine;

/// <summary>
/// Each test gets a new world (uid 7) with a config folder of its own, removed afterwards.
/// </summary>
public abstract class WorldTest : IDisposable
{
    protected readonly string ConfigPath = Path.Combine(Path.GetTempPath(), "spawntracker-tests", Guid.NewGuid().ToString("N"));
    protected SpawnTrackerPlugin Plugin;

    protected WorldTest()
    {
        Host.NewWorld(7L, ConfigPath);
    }

    public void Dispose()
    {
        Host.Quit();
        if (Directory.Exists(ConfigPath))
        {
            Directory.Delete(ConfigPath, true);
        }
    }

    protected ConfigEntry<T> Setting<T>(string section, string key) => Host.Setting<T>(Plugin, section, key);

    /// <summary>
    /// Runs a frame (starting the plug-in first if needed) and returns the nearby list's lines.
    /// </summary>
    protected List<string> List()
    {
        Plugin = Plugin ?? Host.Start();
        Host.Frame(Plugin);
        // List lines start with the distance, right-aligned; the header and labels do not.
        return Host.Screen().Where(text => text.StartsWith(" ")).ToList();
    }

    protected static bool Drawn(string text, Color color) =>
        GUI.drawn.Any(d => d.color.r > 0f && d.text.Contains("<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color>"));
}
