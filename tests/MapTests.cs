/*
 * Checks the spawner pins on the map, the F9 key and the checkboxes drawn on the large map. Pins
 * are read through Host.Pins, next to a pin of the player's own that the plug-in must leave alone.
 */
using System;
using System.Linq;
using SpawnTracker;
using UnityEngine;
using Xunit;

public class MapTests : WorldTest
{
    [Fact]
    public void PinsFollowTheSpawnersAndF9()
    {
        Minimap.PinData own = Minimap.instance.AddPin(new Vector3(5f, 0f, 5f), Minimap.PinType.Icon0, "Home", true, false);
        CreatureSpawner counting = Host.Spawner("Skeleton", new Vector3(0f, 0f, 10f), 10f);
        ZDOMan.instance.DestroyZDO(Host.Spawn(counting, 4));
        // A respawn of 0 means dead for good, so this spawner gets no pin until the map's
        // ShowNonRespawning is on.
        CreatureSpawner dead = Host.Spawner("Skeleton", new Vector3(0f, 0f, 20f), 0f);
        ZDOMan.instance.DestroyZDO(Host.Spawn(dead));
        List();

        Minimap.PinData pin = Host.Pins().Single(p => p != own);
        // The pin sits at the spawner's x and z with icon type Icon3. Its name holds the spawner's
        // name and status, and its icon is filled with the waiting colour.
        Assert.Equal((0f, 10f, Minimap.PinType.Icon3, "Skeleton\nRespawns in 6:00"), (pin.m_pos.x, pin.m_pos.z, pin.m_type, pin.m_name));
        Assert.Equal(Colors.Waiting, pin.m_icon.texture.GetPixel(16, 16));

        ZNet.instance.m_time += TimeSpan.FromMinutes(1);
        List();
        // A minute later the same pin object is updated in place, shown name text included.
        Assert.Same(pin, Host.Pins().Single(p => p != own));
        Assert.Equal("Skeleton\nRespawns in 5:00", pin.m_NamePinData.PinNameText.text);

        Setting<bool>("4 - Map", "ShowNonRespawning").Value = true;
        List();
        Assert.Equal("Skeleton\nDead · does not respawn", Host.Pins().Last().m_name);

        // F9 removes only the spawner pins, and a second press restores both, each change
        // announced on screen. While the plug-in is disabled, F9 leaves ShowMarkers as it was.
        Input.keysDown.Add(KeyCode.F9);
        Host.Frame(Plugin, 0.1f);
        Assert.Equal(new[] { own }, Host.Pins());
        Input.keysDown.Add(KeyCode.F9);
        Host.Frame(Plugin, 0.1f);
        Assert.Equal(3, Host.Pins().Count);
        Assert.Equal(new[] { "Spawner markers: off", "Spawner markers: on" }, MessageHud.instance.m_shown.Select(m => m.Value));

        Setting<bool>("1 - General", "Enabled").Value = false;
        Input.keysDown.Add(KeyCode.F9);
        List();
        Assert.True(Setting<bool>("4 - Map", "ShowMarkers").Value);
    }

    [Fact]
    public void MapCheckboxesFlipTheSettings()
    {
        Host.Spawn(Host.Spawner("Skeleton", new Vector3(0f, 0f, 10f), 10f));
        Minimap.instance.m_largeMapOpen = true;
        List();
        GUI.Drawn[] toggles = GUI.drawn.Where(d => d.kind == "Toggle").ToArray();
        Assert.Equal(new[] { " Spawner markers", " Include remembered (far)" }, toggles.Select(t => t.text));
        // The checkbox box sits at (20, 80).
        Assert.Equal((20f, 80f), (GUI.drawn[0].rect.x, GUI.drawn[0].rect.y));
        Assert.Single(Host.Pins());

        // After a click inside the first checkbox and two frames, markers are off and the pin is
        // gone.
        GUI.click = new Vector2(toggles[0].rect.x + 5f, toggles[0].rect.y + 5f);
        Host.Frame(Plugin, 0.1f);
        Host.Frame(Plugin, 0.1f);
        Assert.False(Setting<bool>("4 - Map", "ShowMarkers").Value);
        Assert.Empty(Host.Pins());

        GUI.click = new Vector2(toggles[1].rect.x + 5f, toggles[1].rect.y + 5f);
        Host.Frame(Plugin, 0.1f);
        // Turned on while markers are off, the remembered checkbox is drawn disabled.
        Assert.True(Setting<bool>("4 - Map", "ShowRemembered").Value);
        Assert.False(GUI.drawn.Last().enabled);

        Setting<bool>("4 - Map", "ShowMapToggles").Value = false;
        List();
        Assert.Empty(GUI.drawn);
    }

    [Fact]
    public void PinsAreRecreatedWhenTextSwitchesOrTheGameDropsThem()
    {
        Host.Spawn(Host.Spawner("Skeleton", new Vector3(0f, 0f, 10f), 10f));
        List();
        Minimap.PinData first = Host.Pins().Single();

        // Switching marker text off replaces the pin with a new one that has no name and no name
        // data.
        Setting<bool>("4 - Map", "ShowMarkerText").Value = false;
        List();
        Minimap.PinData plain = Host.Pins().Single();
        Assert.NotSame(first, plain);
        Assert.Equal("", plain.m_name);
        Assert.Null(plain.m_NamePinData);

        // Pins dropped from the map, or a whole new map, are noticed on the next pass, and the pin
        // is added again.
        Host.Pins().Clear();
        List();
        Assert.Single(Host.Pins());

        Minimap.instance = new Minimap();
        List();
        Assert.Single(Host.Pins());
    }
}
