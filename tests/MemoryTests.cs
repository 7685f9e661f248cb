/*
 * Checks the per-world spawner memory: its tab-separated file, reading it back after a restart,
 * forgetting on request or after a grace time, and the settings that turn parts of it off. Restart
 * destroys the plug-in, the map and every loaded spawner before starting afresh, so whatever is
 * shown afterwards comes from the file. UID 7 is the world's own UID in these tests.
 */
using System;
using System.IO;
using System.Linq;
using SpawnTracker;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MemoryTests : WorldTest
{
    private string FileOf(long world) => Path.Combine(ConfigPath, "SpawnTracker", "world_" + world + ".tsv");

    private static string[] PinNames() => Host.Pins().Select(p => p.m_name).ToArray();

    private static CreatureSpawner Alive(float z)
    {
        CreatureSpawner spawner = Host.Spawner("Skeleton", new Vector3(0f, 0f, z), 10f);
        Host.Spawn(spawner);
        return spawner;
    }

    // Quits the game (the plug-in and the map) with every spawner unloaded, then starts again.
    private void Restart()
    {
        Object.Destroy(Plugin.gameObject);
        Minimap.instance = new Minimap();
        foreach (CreatureSpawner spawner in Object.FindObjectsByType<CreatureSpawner>(FindObjectsSortMode.None))
        {
            Object.Destroy(spawner.gameObject);
        }
        Plugin = Host.Start();
    }

    [Fact]
    public void MemoryIsSavedAfterTenSecondsAndReadBackByANewPlugin()
    {
        Alive(50f);
        CreatureSpawner dead = Host.Spawner("Skeleton", new Vector3(0f, 0f, 60f), 10f);
        ZDOMan.instance.DestroyZDO(Host.Spawn(dead, 4));
        List();
        // Nothing is written before 10 s of frames. At 9.9 + 0.1 s both records are saved, one
        // line each.
        Host.Frame(Plugin, 9.9f);
        Assert.False(File.Exists(FileOf(7)));
        Host.Frame(Plugin, 0.1f);
        Assert.Equal(2, File.ReadAllLines(FileOf(7)).Length);

        ZNet.instance.m_time += TimeSpan.FromMinutes(1);
        // After the restart both spawners are unloaded. The living one shows as last seen, and the
        // countdown continues at 10 - 4 - 1 = 5 minutes without a ready message.
        Restart();
        List();
        Assert.Equal(new[] { "Skeleton\nAlive (last seen)", "Skeleton\nRespawns in 5:00" }, PinNames());
        Assert.Empty(MessageHud.instance.m_shown);
    }

    [Fact]
    public void ForgetAllEmptiesTheWorldsMemory()
    {
        Alive(50f);
        CreatureSpawner left = Alive(60f);
        List();
        // The destroyed spawner keeps its pin from memory.
        Object.Destroy(left.gameObject);
        Host.Frame(Plugin, 10f);
        Assert.Equal(2, PinNames().Length);

        // ForgetAll works as a button: it flips back to false and empties the file and the pins.
        // The next scan relearns only the loaded spawner.
        Setting<bool>("6 - Memory", "ForgetAll").Value = true;
        Assert.False(Setting<bool>("6 - Memory", "ForgetAll").Value);
        Assert.Empty(File.ReadAllLines(FileOf(7)));
        Assert.Empty(Host.Pins());
        List();
        Assert.Equal(new[] { "Skeleton\nAlive" }, PinNames());
    }

    [Fact]
    public void LeavingSavesAndAnotherWorldOpensItsOwnMemory()
    {
        CreatureSpawner first = Alive(50f);
        List();
        ZNet world = ZNet.instance;
        // Leaving saves the one record and clears the pins.
        ZNet.instance = null;
        List();
        Assert.Single(File.ReadAllLines(FileOf(7)));
        Assert.Empty(Host.Pins());

        ZNet.instance = world;
        // World 8 opens its own memory, so only the new spawner is pinned.
        world.m_worldUID = 8L;
        Object.Destroy(first.gameObject);
        Alive(70f);
        List();
        Assert.Equal(new[] { "Skeleton\nAlive" }, PinNames());

        Object.Destroy(Object.FindObjectsByType<CreatureSpawner>(FindObjectsSortMode.None)[0].gameObject);
        // Switching back saves world 8's record and reloads world 7's, which shows as last seen.
        world.m_worldUID = 7L;
        List();
        Assert.Single(File.ReadAllLines(FileOf(8)));
        Assert.Equal(new[] { "Skeleton\nAlive (last seen)" }, PinNames());
    }

    [Fact]
    public void FileKeepsEveryFieldAndSkipsDamagedLines()
    {
        var memory = new SpawnMemory();
        memory.Open(7L);
        var nest = new SpawnRecord
        {
            Key = SpawnMemory.KeyFor(SpawnerKind.Area, new Vector3(1.25f, 2.5f, -3.75f)), Kind = SpawnerKind.Area,
            Prefabs = new[] { "Greydwarf", "Greydwarf_Elite" }, Position = new Vector3(1.25f, 2.5f, -3.75f), RespawnMinutes = 12.5f,
            LastAliveTicks = Host.WorldStart.Ticks, AliveLastSeen = true, SpawnedBefore = true, NotifiedReady = true, Grouped = true
        };
        var spawner = new SpawnRecord { Key = SpawnMemory.KeyFor(SpawnerKind.Creature, Vector3.up), Kind = SpawnerKind.Creature, Prefabs = new[] { "Skeleton" } };
        memory.Records[nest.Key] = nest;
        memory.Records[spawner.Key] = spawner;
        memory.MarkDirty();
        memory.Save();
        Assert.Equal(new[] { "A:2:2:-8", "C:0:1:0" }, memory.Records.Keys);

        string[] lines = File.ReadAllLines(FileOf(7));
        string[] fields = lines[0].Split('\t');
        // Three lines are appended: one with too few fields, the first line with its key and
        // respawn time turned into words, and the first line's first 11 fields under the key
        // "old".
        File.WriteAllLines(FileOf(7), lines.Concat(new[]
        {
            "short\tC\tSkeleton\t1",
            lines[0].Replace(nest.Key, "number").Replace("12.5", "twelve"),
            string.Join("\t", fields.Take(11)).Replace(nest.Key, "old")
        }));
        memory.Open(7L);

        // Only the short line and the unparsable one are dropped. The 11-field line loads with
        // Grouped false, and the saved records keep every field.
        Assert.Equal(new[] { nest.Key, spawner.Key, "old" }, memory.Records.Keys);
        Func<SpawnRecord, string> all = r => string.Join(",", r.Key, r.Kind, string.Join("|", r.Prefabs), r.Position.x, r.Position.y, r.Position.z,
            r.RespawnMinutes, r.LastAliveTicks, r.AliveLastSeen, r.SpawnedBefore, r.NotifiedReady, r.Grouped);
        Assert.Equal(all(nest), all(memory.Records[nest.Key]));
        Assert.Equal(all(spawner), all(memory.Records[spawner.Key]));
        Assert.False(memory.Records["old"].Grouped);
    }

    [Fact]
    public void MissingSpawnersNearbyAreForgottenAfterTheGraceTime()
    {
        Alive(20f);
        Alive(40f);
        List();
        Restart();
        List();
        // At 14 s both unloaded records are still pinned. By 15.5 s the one at 20 m is forgotten
        // and the one at 40 m is kept.
        Host.Frame(Plugin, 14f);
        Assert.Equal(2, Host.Pins().Count);
        Host.Frame(Plugin, 1.5f);
        Assert.Equal(new[] { 40f }, Host.Pins().Select(p => p.m_pos.z));
    }

    [Fact]
    public void MemorySettingsLeaveOutFilesAndNests()
    {
        Host.Nest(new Vector3(0f, 0f, 50f), 0f, "Greydwarf");
        List();
        Restart();
        // The nest's record outlives its component until RememberSpawnAreas is turned off.
        Object.Destroy(Object.FindObjectsByType<SpawnArea>(FindObjectsSortMode.None)[0]);
        List();
        Assert.Equal(new[] { "Spawner: Greydwarf" }, PinNames());
        Setting<bool>("6 - Memory", "RememberSpawnAreas").Value = false;
        List();
        Assert.Empty(Host.Pins());

        File.Delete(FileOf(7));
        // With Remember off, no file is written, even across a restart.
        Setting<bool>("6 - Memory", "Remember").Value = false;
        Alive(50f);
        List();
        Restart();
        Assert.False(File.Exists(FileOf(7)));
    }
}
