/*
 * Checks how plug-ins in one world share spawner records and nest timers. Two full plug-ins run as
 * separate clients by switching the session ID and config folder before each frame. Peer builds
 * only the sharing part, over its own SpawnMemory and ModConfig, so merges and timers can be
 * driven tick by tick. Two players are set up front, since changes made alone are not sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using SpawnTracker;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MultiplayerTests : WorldTest
{
    public MultiplayerTests()
    {
        ZNet.instance.m_players = 2;
    }

    // A copy of the sharing part as the plug-in joins it, with a memory and settings of its own.
    private sealed class Peer
    {
        public readonly SpawnMemory Memory = new SpawnMemory();
        public readonly ModConfig Config = new ModConfig(new ConfigFile());
        public readonly Multiplayer Sharing;

        /// <summary>
        /// Opens the world's memory and seeds one Skeleton record per key, last alive at tick 5.
        /// </summary>
        public Peer(long world = 7L, params string[] keys)
        {
            Memory.Open(world);
            Sharing = new Multiplayer(Memory, Config, new ManualLogSource("SpawnTracker"));
            foreach (string key in keys)
            {
                Memory.Records[key] = new SpawnRecord { Key = key, Prefabs = new[] { "Skeleton" }, LastAliveTicks = 5L };
            }
        }

        /// <summary>
        /// Ticks the sharing part with each named timer at 12 s remaining.
        /// </summary>
        public void Tick(params string[] timers) =>
            Sharing.Tick(timers.Select(key => new KeyValuePair<string, float>(key, 12f)).ToList());

        /// <summary>
        /// Returns the remaining seconds of a timer received for the key, or null if there is none.
        /// </summary>
        public float? Timer(string key) => Sharing.TryGetTimer(key, out float remaining) ? remaining : (float?)null;
    }

    // Each copy runs its frames as its own client: its own session and config folder.
    private void Frame(SpawnTrackerPlugin plugin, long session, float seconds)
    {
        ZDOMan.instance.m_sessionID = session;
        Paths.ConfigPath = Path.Combine(ConfigPath, session.ToString());
        Host.Frame(plugin, seconds);
    }

    [Fact]
    public void TwoPlayersShareSpawnersAndNestTimers()
    {
        CreatureSpawner[] spawners = new[] { 10f, 20f, 30f }.Select(z => Host.Spawner("Skeleton", new Vector3(0f, 0f, z), 10f)).ToArray();
        ZDOMan.instance.DestroyZDO(Host.Spawn(spawners[0], 4));
        SpawnArea nest = Host.Nest(new Vector3(5f, 0f, 5f), 18f, "Greydwarf");
        SpawnTrackerPlugin a = Host.Start(), b = Host.Start();
        // B's memory is read from its private field.
        SpawnMemory memoryOfB = Traverse.Create(b).Field<SpawnMemory>("_memory").Value;

        // A scans first. Once the spawners are destroyed, B has none loaded and learns all three
        // from A, each marked SilentOnce.
        Frame(a, 1L, 1f);
        foreach (CreatureSpawner spawner in spawners)
        {
            Object.Destroy(spawner.gameObject);
        }
        Frame(b, 2L, 0f);
        Assert.Contains("Timer owned by another player (0/3 near, 0/20 total)", Host.Screen().Last());
        SpawnRecord[] shared = memoryOfB.Records.Values.Where(r => r.Kind == SpawnerKind.Creature).ToArray();
        Assert.Equal(3, shared.Length);
        Assert.All(shared, r => Assert.True(r.SilentOnce));

        // B first names another player as the timer's owner. After A's next frame, it shows A's
        // shared countdown.
        Frame(a, 1L, 2f);
        Frame(b, 2L, 0f);
        Assert.Contains("Next in ~0:12 (0/3 near, 0/20 total)", Host.Screen().Last());

        // The first spawner's zone is loaded on A's side only, where its creature came back.
        Host.Spawn(Host.Spawner("Skeleton", new Vector3(0f, 0f, 10f), 10f));
        // Ten seconds of A's frames carry the respawn over to B: its record turns alive at A's
        // world time.
        Frame(a, 1L, 10f);
        Assert.True(memoryOfB.Records[shared[0].Key].AliveLastSeen);
        Assert.Equal(Host.WorldStart.Ticks, memoryOfB.Records[shared[0].Key].LastAliveTicks);
    }

    [Fact]
    public void MergeAddsUnknownAndUpdatesOnlyWhatIsNotLoaded()
    {
        // A holds 150 extra records plus five named ones, and B knows four of the named ones.
        Peer a = new Peer(7L, Enumerable.Range(0, 150).Select(i => "k" + i).Concat(new[] { "newer", "learned", "loaded", "older", "nest" }).ToArray());
        Peer b = new Peer(7L, "newer", "learned", "loaded", "older");
        a.Memory.Records["newer"].LastAliveTicks = 10L;
        a.Memory.Records["loaded"].LastAliveTicks = 10L;
        a.Memory.Records["older"].LastAliveTicks = 1L;
        a.Memory.Records["learned"].LastAliveTicks = 1L;
        a.Memory.Records["learned"].SpawnedBefore = true;
        a.Memory.Records["nest"].Kind = SpawnerKind.Area;
        b.Memory.Records["loaded"].Loaded = true;
        b.Config.RememberSpawnAreas.Value = false;

        a.Tick();
        b.Tick();

        Assert.Equal(154, b.Memory.Records.Count);
        Assert.True(b.Memory.Records["k149"].SilentOnce);
        // B ends with 4 + 150 = 154 records. The nest is skipped because B does not remember spawn
        // areas, and k149 arrives marked SilentOnce. Newer ticks (10 over 5) win, and
        // SpawnedBefore is learned even from an older record. B's loaded record, and the one A
        // holds older (1), both keep 5.
        Assert.Equal((10L, true, 5L, 5L), (b.Memory.Records["newer"].LastAliveTicks, b.Memory.Records["learned"].SpawnedBefore,
            b.Memory.Records["loaded"].LastAliveTicks, b.Memory.Records["older"].LastAliveTicks));
    }

    [Fact]
    public void PackagesFromOtherWorldsProtocolsOrCutShortAreDropped()
    {
        // Records and timers sent from world 8 are ignored in world 7, and B's own timer is not
        // reported back to it.
        Peer other = new Peer(8L, "k"), b = new Peer();
        b.Tick("own");
        other.Sharing.Changed.Add("k");
        other.Tick("nest");
        Assert.Empty(b.Memory.Records);
        Assert.Null(b.Timer("nest"));
        Assert.Null(b.Timer("own"));

        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        // Protocols 2 and 1, each claiming one entry but carrying none, log exactly one
        // malformed-message warning between them.
        foreach (int protocol in new[] { 2, 1 })
        {
            ZPackage package = new ZPackage();
            package.Write(protocol);
            package.Write(123L);
            package.Write(7L);
            package.Write(1);
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "ixnerex.SpawnTracker.Timers", package);
        }
        Console.SetOut(console);
        Assert.StartsWith("[Warning:SpawnTracker] Ignored a malformed message from another player: ", log.ToString());
        Assert.Single(log.ToString().Trim().Split('\n'));
    }

    [Fact]
    public void SharedTimersAgeAndExpire()
    {
        Peer a = new Peer(), b = new Peer();
        b.Tick();
        a.Tick("nest");
        // The 12 s timer reads 8 after 4 s, yet 2.5 s later it is gone even though 5.5 s would
        // remain.
        Time.time += 4f;
        Assert.Equal(8f, b.Timer("nest"));
        Time.time += 2.5f;
        Assert.Null(b.Timer("nest"));

        a.Tick("nest");
        // Turning receiving off hides a timer already sent, and turning sending off keeps a new
        // one from arriving.
        b.Config.ReceiveShared.Value = false;
        Assert.Null(b.Timer("nest"));
        a.Config.ShareNestTimers.Value = false;
        b.Config.ReceiveShared.Value = true;
        Time.time += 3f;
        a.Tick("quiet");
        Assert.Null(b.Timer("quiet"));
    }

    [Fact]
    public void ChangesMadeAloneOrWithSharingOffAreNeverSent()
    {
        Peer a = new Peer(7L, "alone", "private"), b = new Peer();
        b.Tick();
        // A change made alone, or while sharing is off, is dropped rather than kept: re-enabling
        // sharing and ticking again sends nothing.
        ZNet.instance.m_players = 1;
        a.Sharing.Changed.Add("alone");
        a.Tick();
        ZNet.instance.m_players = 2;
        a.Config.ShareDiscoveries.Value = false;
        a.Sharing.Changed.Add("private");
        Time.time += 10f;
        a.Tick();
        a.Config.ShareDiscoveries.Value = true;
        Time.time += 10f;
        a.Tick();
        Assert.Empty(b.Memory.Records);
    }
}
