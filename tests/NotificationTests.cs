/*
 * Drives the tracker's notifications through simulated frames and checks what lands on the message
 * hud. Helpers kill and respawn a spawner's creature across frames, or leave a spawner with a dead
 * creature behind while game time moves on. Each assertion reads only the messages shown since the
 * last read.
 */
using System;
using System.Linq;
using SpawnTracker;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class NotificationTests : WorldTest
{
    private static string[] Messages()
    {
        string[] shown = MessageHud.instance.m_shown.Select(m => m.Key + ": " + m.Value).ToArray();
        // Clearing means the next call returns only messages shown after this one.
        MessageHud.instance.m_shown.Clear();
        return shown;
    }

    // The creatures die and come back, a scan apart.
    private void DieAndComeBack(params CreatureSpawner[] spawners)
    {
        foreach (CreatureSpawner spawner in spawners)
        {
            // Each creature is killed by destroying the ZDO that the spawner's SpawnedGhost
            // connection points at.
            ZDOMan.instance.DestroyZDO(ZDOMan.instance.GetZDO(spawner.GetComponent<ZNetView>().GetZDO()
                .GetConnectionZDOID(ZDOExtraData.ConnectionType.SpawnedGhost)));
        }
        // This frame lets the scan see every spawner without its creature before any creature
        // comes back.
        List();
        foreach (CreatureSpawner spawner in spawners)
        {
            Host.Spawn(spawner);
        }
        List();
    }

    // A spawner seen with its creature just dead, then left behind: only remembered.
    private CreatureSpawner SeenDeadFarAway(float z)
    {
        CreatureSpawner spawner = Host.Spawner("Skeleton", new Vector3(0f, 0f, z), 1f);
        ZDOMan.instance.DestroyZDO(Host.Spawn(spawner));
        return spawner;
    }

    [Fact]
    public void RespawnShowsAMessageOnce()
    {
        CreatureSpawner spawner = Host.Spawner("Skeleton", new Vector3(0f, 0f, 10f), 10f);
        Host.Spawn(spawner);
        List();
        Assert.Empty(Messages());

        DieAndComeBack(spawner);
        // The expected array holds exactly one entry, so this further frame must not repeat the
        // message.
        List();
        Assert.Equal(new[] { "TopLeft: Skeleton respawned" }, Messages());
    }

    [Fact]
    public void SettingsChooseWhereAndWhetherMessagesShow()
    {
        CreatureSpawner first = Host.Spawner("Skeleton", new Vector3(0f, 0f, 10f), 10f);
        CreatureSpawner second = Host.Spawner("Skeleton", new Vector3(0f, 0f, 20f), 10f);
        Host.Spawn(first);
        Host.Spawn(second);
        List();
        Setting<NotificationPosition>("5 - Notifications", "Position").Value = NotificationPosition.Center;
        DieAndComeBack(first, second);
        // Both respawns fall in the same scan, so they come out as one message with a count of 2.
        Assert.Equal(new[] { "Center: 2× Skeleton respawned" }, Messages());

        Setting<bool>("5 - Notifications", "Enabled").Value = false;
        DieAndComeBack(first);
        Setting<bool>("5 - Notifications", "Enabled").Value = true;
        List();
        Setting<bool>("5 - Notifications", "OnRespawn").Value = false;
        DieAndComeBack(first);
        // Nothing has been read since the merged message, so this covers both the disabled run and
        // the run with OnRespawn off.
        Assert.Empty(Messages());
    }

    [Fact]
    public void FarSpawnersCanRespawnOncePerCountdownWithTheNearestDistance()
    {
        CreatureSpawner[] spawners = { SeenDeadFarAway(150f), SeenDeadFarAway(120f), SeenDeadFarAway(130f), SeenDeadFarAway(40f) };
        // The message counts only two of the four and reports 120 m, the nearest of those counted.
        // The 130 m spawner differs from the rest only by this group radius, and the 40 m one only
        // by its distance.
        spawners[2].m_spawnGroupRadius = 5f;
        SeeLeaveAndWait(spawners);
        Assert.Equal(new[] { "TopLeft: 2× Skeleton can respawn (120 m away)" }, Messages());
        // A spawner that has already been announced stays silent on later frames.
        List();
        Assert.Empty(Messages());

        // A new countdown seen at the spawner arms it again.
        SeeLeaveAndWait(SeenDeadFarAway(120f));
        Assert.Equal(new[] { "TopLeft: Skeleton can respawn (120 m away)" }, Messages());

        Setting<bool>("5 - Notifications", "OnReadyFar").Value = false;
        SeeLeaveAndWait(SeenDeadFarAway(120f));
        Assert.Empty(Messages());
    }

    // The spawners are seen, left behind, and their one-minute countdowns run out.
    private void SeeLeaveAndWait(params CreatureSpawner[] spawners)
    {
        List();
        foreach (CreatureSpawner spawner in spawners)
        {
            Object.Destroy(spawner.gameObject);
        }
        List();
        ZNet.instance.m_time += TimeSpan.FromMinutes(1);
        List();
    }

    [Fact]
    public void FirstScanOfAWorldIsSilent()
    {
        Host.Spawn(Host.Spawner("Skeleton", new Vector3(0f, 0f, 10f), 10f));
        CreatureSpawner far = SeenDeadFarAway(120f);
        List();
        Object.Destroy(Plugin.gameObject);
        Object.Destroy(far.gameObject);
        ZNet.instance.m_time += TimeSpan.FromMinutes(1);

        // The new plug-in instance sees one creature alive and the far spawner's minute already
        // passed, yet its first scans raise nothing.
        Plugin = Host.Start();
        List();
        List();
        Assert.Empty(Messages());
    }
}
