using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using SpawnTracker;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The host's part around the plug-in, done through the stand-ins in stubs/: the game's world, the
/// engine's frames and what the screen shows. The start and the tests both drive the plug-in with it.
/// </summary>
public static class Host
{
    public static readonly DateTime WorldStart = new DateTime(2026, 6, 1, 12, 0, 0);

    private static readonly AccessTools.FieldRef<Minimap, List<Minimap.PinData>> MinimapPins =
        AccessTools.FieldRefAccess<Minimap, List<Minimap.PinData>>("m_pins");
    private static readonly AccessTools.FieldRef<SpawnArea, float> SpawnTimer =
        AccessTools.FieldRefAccess<SpawnArea, float>("m_spawnTimer");

    /// <summary>
    /// An empty scene and new game instances: world time WorldStart, daytime, English, a screen of
    /// 1920 x 1080, the player at the origin and the camera on it looking along +z.
    /// </summary>
    public static void NewWorld(long worldUid, string configPath)
    {
        Quit();
        Paths.ConfigPath = configPath;
        Time.time = 0f;
        UnityEngine.Screen.width = 1920;
        UnityEngine.Screen.height = 1080;
        GUI.drawn.Clear();
        GUI.click = null;
        Input.keysDown.Clear();
        EnvMan.s_day = true;
        InventoryGui.s_visible = false;
        Menu.s_visible = false;

        ZNet.instance = new ZNet { m_worldUID = worldUid, m_time = WorldStart };
        ZDOMan.instance = new ZDOMan();
        ZNetScene.instance = new ZNetScene();
        ZRoutedRpc.instance = new ZRoutedRpc();
        ZoneSystem.instance = new ZoneSystem();
        Minimap.instance = new Minimap();
        MessageHud.instance = new MessageHud();
        Localization.instance = new Localization();
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        Camera.main = new GameObject("Camera").AddComponent<Camera>();

        Prefab("Skeleton", "enemy_skeleton", "Skeleton");
        Prefab("Greydwarf", "enemy_greydwarf", "Greydwarf");
        Prefab("Greydwarf_Elite", "enemy_greydwarfbrute", "Greydwarf brute");
        Prefab("Boar", "enemy_boar", "Boar");
    }

    /// <summary>
    /// Destroys every component of the scene, the plug-in's too, as the engine does at quit.
    /// </summary>
    public static void Quit()
    {
        foreach (Component component in Object.FindObjectsByType<Component>(FindObjectsSortMode.None))
        {
            Object.Destroy(component);
        }
    }

    public static void Prefab(string name, string token, string word)
    {
        GameObject prefab = new GameObject(name);
        prefab.AddComponent<Character>().m_name = "$" + token;
        ZNetScene.instance.m_prefabs.Add(prefab);
        Localization.instance.m_words[token] = word;
    }

    public static SpawnTrackerPlugin Start() => new GameObject("BepInEx_Manager").AddComponent<SpawnTrackerPlugin>();

    public static ConfigEntry<T> Setting<T>(SpawnTrackerPlugin plugin, string section, string key) =>
        plugin.Config.Bind(section, key, default(T));

    /// <summary>
    /// One engine frame: the clock moves on, then Update and OnGUI; keys pressed for it are released.
    /// </summary>
    public static void Frame(SpawnTrackerPlugin plugin, float seconds = 1f)
    {
        Time.time += seconds;
        GUI.drawn.Clear();
        plugin.SendMessage("Update");
        plugin.SendMessage("OnGUI");
        Input.keysDown.Clear();
    }

    public static CreatureSpawner Spawner(string prefab, Vector3 position, float respawnMinutes)
    {
        GameObject go = new GameObject("Spawner_" + prefab);
        go.transform.position = position;
        go.AddComponent<ZNetView>();
        CreatureSpawner spawner = go.AddComponent<CreatureSpawner>();
        spawner.m_creaturePrefab = ZNetScene.instance.GetPrefab(prefab);
        spawner.m_respawnTimeMinuts = respawnMinutes;
        return spawner;
    }

    /// <summary>
    /// Links a new creature to the spawner, alive since minutesAgo of world time; it lives while
    /// its ZDO exists (ZDOMan.DestroyZDO kills it).
    /// </summary>
    public static ZDO Spawn(CreatureSpawner spawner, double minutesAgo = 0)
    {
        ZDO creature = ZDOMan.instance.CreateNewZDO();
        ZDO zdo = spawner.GetComponent<ZNetView>().GetZDO();
        zdo.SetConnection(ZDOExtraData.ConnectionType.SpawnedGhost, creature.m_uid);
        zdo.Set(ZDOVars.s_aliveTime, ZNet.instance.m_time.AddMinutes(-minutesAgo).Ticks);
        return creature;
    }

    public static SpawnArea Nest(Vector3 position, float spawnTimer, params string[] prefabs)
    {
        GameObject go = new GameObject("Nest");
        go.transform.position = position;
        go.AddComponent<ZNetView>();
        SpawnArea area = go.AddComponent<SpawnArea>();
        area.m_prefabs = prefabs.Select(name => new SpawnArea.SpawnData { m_prefab = ZNetScene.instance.GetPrefab(name) }).ToList();
        SpawnTimer(area) = spawnTimer;
        return area;
    }

    public static BaseAI Mob(string name, Vector3 position, bool tamed = false)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<Character>().m_tamed = tamed;
        return go.AddComponent<BaseAI>();
    }

    /// <summary>
    /// The texts drawn in the last frame as the player reads them: shadow copies and rich-text
    /// tags left out.
    /// </summary>
    public static List<string> Screen() => GUI.drawn.Where(d => d.color.r > 0f)
        .Select(d => Regex.Replace(d.text, "<[^>]*>", "")).ToList();

    public static List<Minimap.PinData> Pins() => MinimapPins(Minimap.instance);
}
