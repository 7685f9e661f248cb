// The start: plays the host around SpawnTracker. It builds a small world, creates the plug-in as
// BepInEx does, runs frames as the engine does and prints what the player sees.
using System;
using System.IO;
using UnityEngine;

// Removes whatever an earlier run left in this folder, so every run starts from the same empty
// config folder.
string configPath = Path.Combine(Path.GetTempPath(), "spawntracker-example", "config");
if (Directory.Exists(configPath))
{
    Directory.Delete(configPath, true);
}
Host.NewWorld(42L, configPath);

// This spawner's creature stays alive: its ZDO is never destroyed.
CreatureSpawner alive = Host.Spawner("Skeleton", new Vector3(6f, 0f, 18f), 10f);
Host.Spawn(alive);
CreatureSpawner dead = Host.Spawner("Skeleton", new Vector3(-10f, 0f, 34f), 10f);
// This spawner's creature was linked with an alive time 4 minutes before 12:00 and then destroyed,
// so its link now points at no ZDO.
ZDOMan.instance.DestroyZDO(Host.Spawn(dead, 4));
Host.Nest(new Vector3(0f, 0f, 12f), 10f, "Greydwarf");
Host.Mob("Greydwarf(Clone)", new Vector3(3f, 0f, 14f));

SpawnTracker.SpawnTrackerPlugin plugin = Host.Start();
for (int frame = 1; frame <= 4; frame++)
{
    // Frames 1 to 4 run at 12:00, 12:01, 12:02 and 12:03 of world time.
    ZNet.instance.m_time = Host.WorldStart.AddMinutes(frame - 1);
    if (frame == 4)
    {
        // On frame 4 the spawner is linked again, to a new creature alive from 12:03.
        Host.Spawn(dead);
    }
    Host.Frame(plugin);

    Console.WriteLine($"--- frame {frame}, world time {ZNet.instance.m_time:HH:mm}");
    foreach (string text in Host.Screen())
    {
        Console.WriteLine("screen:  " + text.Replace("\n", " / "));
    }
    foreach (Minimap.PinData pin in Host.Pins())
    {
        Console.WriteLine($"map pin: ({pin.m_pos.x:0}, {pin.m_pos.z:0}) {pin.m_name.Replace("\n", " / ")}");
    }
    foreach (var message in MessageHud.instance.m_shown)
    {
        Console.WriteLine($"message: [{message.Key}] {message.Value}");
    }
    // Cleared so that each frame prints only its own messages.
    MessageHud.instance.m_shown.Clear();
}

Host.Quit();
string memory = Path.Combine(configPath, "SpawnTracker", "world_42.tsv");
// The file name carries the world id 42 passed to NewWorld.
Console.WriteLine($"--- quit: {File.ReadAllLines(memory).Length} spawners remembered in {memory}");
