/*
 * Checks the status text and colour shown for a spawn area that Nest places 10 m from the player.
 * The nest is set to 3 near and 8 total, radii of 10 and 30 m, a 20 m trigger distance and a 30 s
 * interval. Mobs placed around it test which ones are counted, and the owner and player position
 * test the inactive states.
 */
using SpawnTracker;
using UnityEngine;
using Xunit;

public class SpawnAreaTests : WorldTest
{
    private static SpawnArea Nest(float spawnTimer)
    {
        SpawnArea area = Host.Nest(new Vector3(0f, 0f, 10f), spawnTimer, "Greydwarf", "Greydwarf_Elite");
        area.m_maxNear = 3;
        area.m_maxTotal = 8;
        area.m_nearRadius = 10f;
        area.m_farRadius = 30f;
        area.m_triggerDistance = 20f;
        area.m_spawnIntervalSec = 30f;
        return area;
    }

    [Fact]
    public void OwnedNestShowsItsTimerAndCounts()
    {
        Nest(26f);
        Host.Mob("Greydwarf(Clone)", new Vector3(4f, 0f, 10f));
        Host.Mob("Greydwarf_Elite(Clone)", new Vector3(0f, 0f, 25f));
        Host.Mob("Greydwarf(Clone)", new Vector3(2f, 0f, 10f), tamed: true);
        Host.Mob("Boar(Clone)", new Vector3(3f, 0f, 10f));

        // The countdown is the 30 s interval minus the 26 s timer. The greydwarf 4 m away counts
        // as near, and the brute 15 m away adds only to the total; the tamed greydwarf and the
        // boar are not counted.
        Assert.Equal(new[] { "  10 m  Spawner: Greydwarf, Greydwarf brute: Next in ~0:04 (1/3 near, 2/8 total)" }, List());
        Assert.True(Drawn("Next in ~0:04 (1/3 near, 2/8 total)", Colors.Ready));
    }

    [Fact]
    public void CountsUseTheGroundPlaneAndBothRadii()
    {
        Nest(10f);
        // This mob is 9 m away across the ground, so it is near despite standing 50 m higher.
        Host.Mob("Greydwarf(Clone)", new Vector3(9f, 50f, 10f));
        // It is 29 m away on the ground, inside the 30 m far radius.
        Host.Mob("Greydwarf(Clone)", new Vector3(0f, -40f, 39f));
        // At 31 m it falls outside both radii.
        Host.Mob("Greydwarf(Clone)", new Vector3(0f, 0f, 41f));

        Assert.Equal("  10 m  Spawner: Greydwarf, Greydwarf brute: Next in ~0:20 (1/3 near, 2/8 total)", List()[0]);
        Assert.True(Drawn("Next in ~0:20 (1/3 near, 2/8 total)", Colors.Waiting));

        Setting<bool>("1 - General", "ShowSpawnAreas").Value = false;
        Assert.Empty(List());
    }

    [Fact]
    public void FullOtherOwnerAndTooFar()
    {
        SpawnArea area = Nest(26f);
        for (int i = 0; i < 3; i++)
        {
            // All three stand under 3 m from the nest and fill the near limit; the mob placed 20 m
            // away adds only to the total.
            Host.Mob("Greydwarf(Clone)", new Vector3(i, 0f, 12f));
        }
        Host.Mob("Greydwarf(Clone)", new Vector3(0f, 0f, 30f));
        Assert.Equal("  10 m  Spawner: Greydwarf, Greydwarf brute: Full (3/3 near, 4/8 total)", List()[0]);
        Assert.True(Drawn("Full (3/3 near, 4/8 total)", Colors.Alive));

        // Removing one of the mobs drops both counts by one.
        Object.Destroy(BaseAI.BaseAIInstances[0]);
        area.GetComponent<ZNetView>().GetZDO().m_owner = 2L;
        Assert.Equal("  10 m  Spawner: Greydwarf, Greydwarf brute: Timer owned by another player (2/3 near, 3/8 total)", List()[0]);
        Assert.True(Drawn("Timer owned by another player (2/3 near, 3/8 total)", Colors.Inactive));

        area.GetComponent<ZNetView>().GetZDO().m_owner = ZDOMan.instance.m_sessionID;
        // This puts the player 25 m from the nest, beyond the 20 m trigger distance.
        Player.m_localPlayer.transform.position = new Vector3(0f, 0f, -15f);
        Assert.Equal("  25 m  Spawner: Greydwarf, Greydwarf brute: Inactive, too far (2/3 near, 3/8 total)", List()[0]);
        Assert.True(Drawn("Inactive, too far (2/3 near, 3/8 total)", Colors.Inactive));
    }
}
