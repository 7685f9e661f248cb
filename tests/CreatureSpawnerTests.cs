/*
 * Checks the status text and colour given to creature spawners in the on-screen list, from
 * countdowns and group limits to the conditions still blocking a ready spawner. Tests place
 * spawners through Host, change their fields or the world state, and read the lines back with
 * List() and their colours with Drawn().
 */
using System;
using System.Linq;
using SpawnTracker;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class CreatureSpawnerTests : WorldTest
{
    /// <summary>
    /// Spawns the creature as if it died diedMinutesAgo minutes back and destroys its ZDO, which
    /// leaves the spawner empty and counting down from respawnMinutes. A respawnMinutes of 0 makes
    /// it a spawner that does not respawn.
    /// </summary>
    private static CreatureSpawner Dead(float z, float respawnMinutes, double diedMinutesAgo)
    {
        CreatureSpawner spawner = Host.Spawner("Skeleton", new Vector3(0f, 0f, z), respawnMinutes);
        ZDOMan.instance.DestroyZDO(Host.Spawn(spawner, diedMinutesAgo));
        return spawner;
    }

    [Fact]
    public void ListShowsCountdownAliveAndDead()
    {
        // With a 10-minute respawn and a death 4 minutes ago, 6:00 remains, and 5:00 once world
        // time moves a minute.
        Dead(10f, 10f, 4);
        Host.Spawn(Host.Spawner("Skeleton", new Vector3(0f, 0f, 20f), 10f));
        Dead(30f, 0f, 4);
        // The spawner at 90 m is absent from the expected lines, so the list stops short of it.
        Host.Spawn(Host.Spawner("Skeleton", new Vector3(0f, 0f, 90f), 10f));

        Assert.Equal(new[] { "  10 m  Skeleton: Respawns in 6:00", "  20 m  Skeleton: Alive", "  30 m  Skeleton: Dead · does not respawn" }, List());
        Assert.True(Drawn("Respawns in 6:00", Colors.Waiting) && Drawn("Alive", Colors.Alive) && Drawn("Dead · does not respawn", Colors.Inactive));

        ZNet.instance.m_time += TimeSpan.FromMinutes(1);
        Assert.Equal("  10 m  Skeleton: Respawns in 5:00", List()[0]);

        Setting<bool>("1 - General", "ShowNonRespawning").Value = false;
        Assert.Equal(2, List().Count);
        Setting<bool>("1 - General", "ShowCreatureSpawners").Value = false;
        Assert.Empty(List());
    }

    [Fact]
    public void CountdownRoundsSecondsUp()
    {
        // Waiting 4200 s with 474.8 s already gone leaves 3725.2 s, which is rounded up to 3726 s
        // = 1:02:06. The second spawner has 60 - 59.7 = 0.3 s left, shown as 0:01, not 0:00.
        Dead(10f, 70f, 474.8 / 60);
        Dead(20f, 1f, 59.7 / 60);
        Assert.Equal(new[] { "  10 m  Skeleton: Respawns in 1:02:06", "  20 m  Skeleton: Respawns in 0:01" }, List());
    }

    [Fact]
    public void GroupsChainAndJoinWithinTheSumOfRadii()
    {
        // A and C are 12 m apart, both within reach of B; D reaches C only through the sum of
        // their radii; E is as close to D but in another group.
        float[] xs = { 0f, 6f, 12f, 18.5f, 24f };
        // A-B and B-C are 6 m apart with radii 3 + 3 = 6, and C-D is 6.5 m with 3 + 3.5 = 6.5, so
        // A to D chain into one group. E is 5.5 m from D, within 3.5 + 3.5 = 7, but is in group 2.
        float[] radii = { 3f, 3f, 3f, 3.5f, 3.5f };
        CreatureSpawner[] spawners = xs.Select(x => Host.Spawner("Skeleton", new Vector3(x, 0f, 20f), 5f)).ToArray();
        for (int i = 0; i < spawners.Length; i++)
        {
            spawners[i].m_spawnGroupID = i < 4 ? 1 : 2;
            spawners[i].m_spawnGroupRadius = radii[i];
            spawners[i].m_maxGroupSpawned = 1;
            if (i > 0)
            {
                // All but A lost their creature 10 minutes ago, past the 5-minute respawn, so each
                // would be ready alone. A's living creature fills the group's limit of one.
                ZDOMan.instance.DestroyZDO(Host.Spawn(spawners[i], 10));
            }
        }
        Host.Spawn(spawners[0]);

        Assert.Equal(new[] { "Alive", "Blocked by group (1/1 alive)", "Blocked by group (1/1 alive)", "Blocked by group (1/1 alive)", "Ready to spawn" },
            List().Select(line => line.Substring(line.IndexOf(": ") + 2)));
    }

    [Fact]
    public void BlockersAreListedInOrder()
    {
        CreatureSpawner spawner = Host.Spawner("Skeleton", new Vector3(0f, 0f, 30f), 10f);
        // Blockers set up here: night-only spawning by day, a 10 m player base at 35 m covering
        // the spawner, a 20 m trigger distance against a spawner 30 m away, a missing required key
        // and a blocking key that is present.
        spawner.m_spawnAtDay = false;
        spawner.m_triggerDistance = 20f;
        spawner.m_requiredGlobalKey = "defeated_first";
        spawner.m_blockingGlobalKey = "defeated_second";
        ZoneSystem.instance.m_globalKeys.Add("defeated_second");
        GameObject workbench = new GameObject("Workbench");
        workbench.transform.position = new Vector3(0f, 0f, 35f);
        EffectArea playerBase = workbench.AddComponent<EffectArea>();
        playerBase.m_type = EffectArea.Type.PlayerBase;
        playerBase.m_radius = 10f;

        Assert.Equal("  30 m  Skeleton: Ready · waiting for night, blocked by a player base, get within 20 m, "
            + "needs more world progress, disabled by world progress", List()[0]);
        Assert.True(Drawn("Ready · waiting for night, blocked by a player base, get within 20 m, needs more world progress, disabled by world progress", Colors.Waiting));

        EnvMan.s_day = false;
        spawner.m_spawnAtNight = false;
        spawner.m_triggerDistance = 40f;
        spawner.m_triggerNoise = 5f;
        Object.Destroy(playerBase);
        ZoneSystem.instance.m_globalKeys[0] = "defeated_first";
        Assert.Equal("  30 m  Skeleton: Ready · waiting for day, needs noise nearby", List()[0]);

        // With no blocker left, the line reads ready and takes the ready colour.
        spawner.m_spawnAtNight = true;
        spawner.m_triggerNoise = 0f;
        Assert.Equal("  30 m  Skeleton: Ready to spawn", List()[0]);
        Assert.True(Drawn("Ready to spawn", Colors.Ready));
    }
}
