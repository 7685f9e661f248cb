// Stand-in for the game itself: not the game, only the world, network and interface types that
// the plug-in reads. Each holds what the host arranges and works its answers out plainly from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class ZNet
{
    public static ZNet instance;
    public long m_worldUID;
    public DateTime m_time;
    public int m_players = 1;

    public long GetWorldUID() => m_worldUID;

    public DateTime GetTime() => m_time;

    public int GetNrOfPlayers() => m_players;
}

public class ZNetScene
{
    public static ZNetScene instance;
    public readonly List<GameObject> m_prefabs = new List<GameObject>();
    // Zones this far from the local player are loaded.
    public float m_loadedRadius = 128f;

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(prefab => prefab.name == name);

    public bool IsAreaReady(Vector3 point)
    {
        return Player.m_localPlayer != null
            && Utils.DistanceXZ(point, Player.m_localPlayer.transform.position) <= m_loadedRadius;
    }
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = ZDOMan.instance.CreateNewZDO();
    }

    public ZDO GetZDO() => m_zdo;

    public bool IsValid() => m_zdo != null;

    public bool IsOwner() => m_zdo != null && m_zdo.m_owner == ZDOMan.instance.m_sessionID;
}

public struct ZDOID
{
    public static readonly ZDOID None = new ZDOID();
    public long m_id;

    public bool IsNone() => m_id == 0L;
}

public static class ZDOExtraData
{
    public enum ConnectionType
    {
        None,
        SpawnedGhost
    }
}

public class ZDOConnection
{
    public ZDOExtraData.ConnectionType m_type;
    public ZDOID m_target;
}

public static class ZDOVars
{
    /// <summary>
    /// This uses string.GetHashCode, which .NET Core seeds afresh in every process. The game's
    /// ZDOVars use a stable hash, so here a value set under this hash can only be read back within
    /// the same run.
    /// </summary>
    public static readonly int s_aliveTime = "alive_time".GetHashCode();
}

public class ZDO
{
    public ZDOID m_uid;
    public long m_owner;
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private ZDOConnection m_connection;

    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out long value) ? value : defaultValue;

    public void Set(int hash, long value) => m_longs[hash] = value;

    public ZDOConnection GetConnection() => m_connection;

    public ZDOID GetConnectionZDOID(ZDOExtraData.ConnectionType type)
    {
        return m_connection != null && m_connection.m_type == type ? m_connection.m_target : ZDOID.None;
    }

    public void SetConnection(ZDOExtraData.ConnectionType type, ZDOID target)
    {
        m_connection = new ZDOConnection { m_type = type, m_target = target };
    }
}

public class ZDOMan
{
    public static ZDOMan instance;
    public long m_sessionID = 1L;
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    private long m_nextID;

    public ZDO CreateNewZDO()
    {
        ZDO zdo = new ZDO { m_uid = new ZDOID { m_id = ++m_nextID }, m_owner = m_sessionID };
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public void DestroyZDO(ZDO zdo) => m_objectsByID.Remove(zdo.m_uid);

    public ZDO GetZDO(ZDOID id) => m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public const long Everybody = 0L;
    private readonly List<KeyValuePair<string, Action<long, object>>> m_handlers =
        new List<KeyValuePair<string, Action<long, object>>>();

    // Every registration stands for one peer.
    public void Register<T>(string name, Action<long, T> handler)
    {
        m_handlers.Add(new KeyValuePair<string, Action<long, object>>(name, (sender, value) => handler(sender, (T)value)));
    }

    // Reaches every handler of that name, the caller's own too, each with its own copy of a
    // package. The stand-in cannot tell which peer called, so the sender given is Everybody.
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        foreach (KeyValuePair<string, Action<long, object>> handler in m_handlers.Where(h => h.Key == methodName).ToList())
        {
            object value = parameters[0] is ZPackage package ? new ZPackage(package.GetArray()) : parameters[0];
            handler.Value(Everybody, value);
        }
    }
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
    }

    public byte[] GetArray() => m_stream.ToArray();

    public void Write(int value) => m_writer.Write(value);

    public void Write(long value) => m_writer.Write(value);

    public void Write(string value) => m_writer.Write(value);

    public void Write(float value) => m_writer.Write(value);

    public void Write(bool value) => m_writer.Write(value);

    public void Write(Vector3 value)
    {
        Write(value.x);
        Write(value.y);
        Write(value.z);
    }

    public int ReadInt() => m_reader.ReadInt32();

    public long ReadLong() => m_reader.ReadInt64();

    public string ReadString() => m_reader.ReadString();

    public float ReadSingle() => m_reader.ReadSingle();

    public bool ReadBool() => m_reader.ReadBoolean();

    public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public static bool IsPlayerInRange(Vector3 point, float range)
    {
        return FindObjectsByType<Player>(FindObjectsSortMode.None)
            .Any(player => Vector3.Distance(player.transform.position, point) < range);
    }
}

public class Character : MonoBehaviour
{
    public string m_name = "";
    public bool m_tamed;

    public bool IsTamed() => m_tamed;
}

public class BaseAI : MonoBehaviour
{
    public static readonly List<BaseAI> BaseAIInstances = new List<BaseAI>();

    private void Awake() => BaseAIInstances.Add(this);

    private void OnDestroy() => BaseAIInstances.Remove(this);
}

public class CreatureSpawner : MonoBehaviour
{
    private static readonly List<CreatureSpawner> m_creatureSpawners = new List<CreatureSpawner>();

    public GameObject m_creaturePrefab;
    public float m_respawnTimeMinuts = 20f;
    public float m_spawnGroupRadius;
    public int m_maxGroupSpawned = 1;
    public int m_spawnGroupID;
    public bool m_spawnAtDay = true;
    public bool m_spawnAtNight = true;
    public bool m_spawnInPlayerBase;
    public float m_triggerDistance = 60f;
    public float m_triggerNoise;
    public string m_requiredGlobalKey = "";
    public string m_blockingGlobalKey = "";
    private ZNetView m_nview;

    /// <summary>
    /// Awake here only keeps the view and registers the spawner. The game's spawner also starts a
    /// repeating update that spawns and respawns creatures, which this stub never does, so links
    /// appear only where they are set on its ZDO.
    /// </summary>
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_creatureSpawners.Add(this);
    }

    private void OnDestroy() => m_creatureSpawners.Remove(this);
}

public class SpawnArea : MonoBehaviour
{
    public class SpawnData
    {
        public GameObject m_prefab;
    }

    public List<SpawnData> m_prefabs = new List<SpawnData>();
    public int m_maxNear = 3;
    public int m_maxTotal = 20;
    public float m_nearRadius = 10f;
    public float m_farRadius = 100f;
    public float m_triggerDistance = 60f;
    public float m_spawnIntervalSec = 30f;
    private ZNetView m_nview;
    // Seconds since the last spawn; read and set only through reflection.
#pragma warning disable CS0414
    private float m_spawnTimer = 0f;
#pragma warning restore CS0414

    /// <summary>
    /// Like the spawner above, this area spawns nothing by itself, while the game's area starts a
    /// repeating spawn update in Awake.
    /// </summary>
    private void Awake() => m_nview = GetComponent<ZNetView>();
}

public class Minimap
{
    public static Minimap instance;
    public bool m_largeMapOpen;
    private List<PinData> m_pins = new List<PinData>();

    public enum PinType
    {
        Icon0,
        Icon1,
        Icon2,
        Icon3
    }

    public class PinNameText
    {
        public string text;
    }

    public class PinNameData
    {
        public PinNameText PinNameText = new PinNameText();
    }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public Sprite m_icon;
        public Image m_iconElement = new Image();
        public PinNameData m_NamePinData;
    }

    public static bool IsOpen() => instance != null && instance.m_largeMapOpen;

    // A pin made with an empty name gets no name label.
    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        PinData pin = new PinData { m_name = name, m_type = type, m_pos = pos };
        if (!string.IsNullOrEmpty(name))
        {
            pin.m_NamePinData = new PinNameData();
            pin.m_NamePinData.PinNameText.text = name;
        }
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin) => m_pins.Remove(pin);
}

public class MessageHud
{
    public static MessageHud instance;
    // Every message shown, in order, for the host to read.
    public readonly List<KeyValuePair<MessageType, string>> m_shown = new List<KeyValuePair<MessageType, string>>();

    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public void ShowMessage(MessageType type, string text) => m_shown.Add(new KeyValuePair<MessageType, string>(type, text));
}

public class Localization
{
    public static Localization instance;
    public string m_language = "English";
    // The word for each token, without its "$".
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public string GetSelectedLanguage() => m_language;

    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", match => m_words.TryGetValue(match.Groups[1].Value, out string word) ? word : match.Value);
    }
}

public static class EnvMan
{
    public static bool s_day = true;

    public static bool IsDay() => s_day;

    public static bool IsNight() => !s_day;
}

public class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type
    {
        None = 0,
        PlayerBase = 1
    }

    public Type m_type;
    public float m_radius;

    public static EffectArea IsPointInsideArea(Vector3 point, Type type, float radius)
    {
        return FindObjectsByType<EffectArea>(FindObjectsSortMode.None).FirstOrDefault(area =>
            (area.m_type & type) != 0 && Vector3.Distance(area.transform.position, point) <= area.m_radius + radius);
    }
}

public class ZoneSystem
{
    public static ZoneSystem instance;
    public readonly List<string> m_globalKeys = new List<string>();

    public List<string> GetGlobalKeys() => m_globalKeys;
}

public static class Utils
{
    public static float DistanceXZ(Vector3 a, Vector3 b)
    {
        return Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
    }

    public static Camera GetMainCamera() => Camera.main;
}

public static class InventoryGui
{
    public static bool s_visible;

    public static bool IsVisible() => s_visible;
}

public static class Menu
{
    public static bool s_visible;

    public static bool IsVisible() => s_visible;
}
