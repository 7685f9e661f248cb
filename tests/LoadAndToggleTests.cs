/*
 * Checks what loading the plug-in logs and binds, and that F8 switches the whole plug-in off and
 * back on. Console output is redirected around Host.Start to capture the log line.
 */
using System;
using System.IO;
using System.Linq;
using SpawnTracker;
using UnityEngine;
using Xunit;

public class LoadAndToggleTests : WorldTest
{
    [Fact]
    public void LoadBindsEverySettingInWrittenOrderAndLogs()
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        Plugin = Host.Start();
        Console.SetOut(console);

        Assert.Equal("[Info   :SpawnTracker] SpawnTracker 0.2.0 loaded. Press F8 to toggle.", log.ToString().Trim());
        // Read as a configuration manager reads them, from the tags of each entry's description.
        var settings = Plugin.Config.Select(entry => (Name: entry.Definition.Section + "/" + entry.Definition.Key,
            Tags: (ConfigurationManagerAttributes)entry.Description.Tags[0])).ToList();
        Assert.Equal(36, settings.Count);
        Assert.Equal(("1 - General/Enabled", "7 - Multiplayer/ReceiveShared"), (settings[0].Name, settings[35].Name));
        Assert.Equal(Enumerable.Range(0, 36).Select(i => 1000 - i), settings.Select(s => s.Tags.Order.Value));
        Assert.Equal(new[] { "1 - General/ScanInterval", "2 - Labels/HeightOffset", "3 - List/OffsetFromRight",
            "3 - List/OffsetFromTop", "4 - Map/TogglesX", "4 - Map/TogglesY" },
            settings.Where(s => s.Tags.IsAdvanced == true).Select(s => s.Name));

        // Range is clamped when set: 1000 is stored as 300.
        Setting<float>("1 - General", "Range").Value = 1000f;
        Assert.Equal(300f, Setting<float>("1 - General", "Range").Value);
    }

    [Fact]
    public void F8TurnsEverythingOffAndOnAgain()
    {
        Host.Spawn(Host.Spawner("Skeleton", new Vector3(0f, 0f, 20f), 10f));
        Assert.Equal(new[] { "  20 m  Skeleton: Alive" }, List());
        Assert.Single(Host.Pins());

        // One F8 press turns Enabled off and clears both the screen and the pins. The next press
        // brings the list line and the pin back.
        Input.keysDown.Add(KeyCode.F8);
        List();
        Assert.False(Setting<bool>("1 - General", "Enabled").Value);
        Assert.Empty(Host.Screen());
        Assert.Empty(Host.Pins());

        Input.keysDown.Add(KeyCode.F8);
        Assert.Equal(new[] { "  20 m  Skeleton: Alive" }, List());
        Assert.Single(Host.Pins());
    }
}
