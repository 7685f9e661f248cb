/*
 * A BepInEx plugin that tracks creature spawners and spawn areas near the local player and shows
 * when they will spawn again. Each scan copies live spawner data into SpawnRecords kept by
 * SpawnMemory, works out a status text and a SpawnState for each record, and passes the records on
 * to the on-screen labels and list, the map markers, the notifications and the multiplayer timer
 * sharing. Update handles the hotkeys, closes the memory when no ZNet instance exists, ticks the
 * memory every frame and starts Scan when `_nextScan` has passed. Inside Scan, spawner info and
 * groups are built before creature spawners are updated, then spawn areas, then records that were
 * not loaded this scan. OnGUI only reads `_nearby` and the records that Scan built, and setting
 * `_nextScan` to zero forces a scan on the next frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace SpawnTracker
{
    // Shows how long until creature spawners and spawn areas within range respawn:
    // on-screen labels and list with their spawn conditions,
    // map markers, respawn notifications, and group sharing with other users.
    [BepInPlugin(Guid, ModName, Version)]
    public class SpawnTrackerPlugin : BaseUnityPlugin
    {
        public const string Guid = "ixnerex.SpawnTracker";
        public const string ModName = "SpawnTracker";
        public const string Version = "0.2.0";

        /// <summary>
        /// Records not loaded this scan are dropped if they lie closer than this, their zone is
        /// ready and the grace period has passed. At that point the spot is loaded but no live
        /// spawner matched the record's key.
        /// </summary>
        private const float ForgetDistance = 32f;
        /// <summary>
        /// Measured from `_memory.LoadedAt`, so the forget check does not run in the first 15
        /// seconds after a memory is opened.
        /// </summary>
        private const float ForgetGraceSeconds = 15f;

        /// <summary>
        /// These three references read the game's fields by name through Harmony's AccessTools and
        /// are resolved once, when the class is initialized.
        /// </summary>
        private static readonly AccessTools.FieldRef<CreatureSpawner, ZNetView> CreatureSpawnerView =
            AccessTools.FieldRefAccess<CreatureSpawner, ZNetView>("m_nview");
        private static readonly AccessTools.FieldRef<SpawnArea, ZNetView> SpawnAreaView =
            AccessTools.FieldRefAccess<SpawnArea, ZNetView>("m_nview");
        private static readonly AccessTools.FieldRef<SpawnArea, float> SpawnAreaTimer =
            AccessTools.FieldRefAccess<SpawnArea, float>("m_spawnTimer");
        /// <summary>
        /// The static spawner list is fetched once and the same list object is kept. It therefore
        /// shows later changes only while the game edits that list in place.
        /// </summary>
        private static readonly List<CreatureSpawner> AllCreatureSpawners =
            (List<CreatureSpawner>)AccessTools.Field(typeof(CreatureSpawner), "m_creatureSpawners").GetValue(null);

        private ModConfig _cfg;
        private readonly SpawnMemory _memory = new SpawnMemory();
        private readonly MapMarkers _markers = new MapMarkers();
        private readonly Notifier _notifier = new Notifier();
        /// <summary>
        /// Rebuilt every scan with the remaining seconds of spawn areas this client owns and has a
        /// player near, and handed to `_multiplayer.Tick`.
        /// </summary>
        private readonly List<KeyValuePair<string, float>> _ownedTimers =
            new List<KeyValuePair<string, float>>();
        private Multiplayer _multiplayer;
        /// <summary>
        /// A per-scan snapshot of every creature spawner that has both a ZDO and a creature prefab.
        /// Both BuildGroups and the group counts read it.
        /// </summary>
        private readonly Dictionary<CreatureSpawner, SpawnerInfo> _spawnerInfo =
            new Dictionary<CreatureSpawner, SpawnerInfo>();
        /// <summary>
        /// Each group member maps to the same shared list instance, so looking up any member gives
        /// the whole group.
        /// </summary>
        private readonly Dictionary<CreatureSpawner, List<CreatureSpawner>> _groups =
            new Dictionary<CreatureSpawner, List<CreatureSpawner>>();
        /// <summary>
        /// Holds loaded, shown records within Range, sorted nearest first. It is only read by
        /// OnGUI.
        /// </summary>
        private readonly List<SpawnRecord> _nearby = new List<SpawnRecord>();
        private readonly List<SpawnRecord> _mapRecords = new List<SpawnRecord>();
        /// <summary>
        /// Scratch list, because removing from `_memory.Records` while enumerating its Values would
        /// throw.
        /// </summary>
        private readonly List<string> _forget = new List<string>();
        /// <summary>
        /// The label rectangles already drawn in the current DrawLabels call, used for overlap
        /// checks.
        /// </summary>
        private readonly List<Rect> _placedLabels = new List<Rect>();
        /// <summary>
        /// Cache of localized creature names, valid only for `_namesLanguage` and cleared when the
        /// language changes.
        /// </summary>
        private readonly Dictionary<string, string> _names = new Dictionary<string, string>();
        private string _namesLanguage;
        /// <summary>
        /// Set when a world is opened, so the first scan passes silent to DescribeCreature and
        /// ready notifications for every remembered spawner are suppressed. It is cleared at the
        /// end of Scan.
        /// </summary>
        private bool _silent;

        /// <summary>
        /// The Time.time at which the next scan is due. Zero means the next Update scans.
        /// </summary>
        private float _nextScan;

        private GUIStyle _labelStyle;
        private GUIStyle _listStyle;
        private GUIStyle _toggleStyle;

        /// <summary>
        /// Alive means the spawner's SpawnedGhost link is set and the linked ZDO still exists.
        /// SpawnedBefore means the ZDO's connection is of type SpawnedGhost.
        /// </summary>
        private struct SpawnerInfo
        {
            public ZDO Zdo;
            public bool Alive;
            public bool SpawnedBefore;
        }

        /// <summary>
        /// Creates the config and the multiplayer helper, logs incomplete translations, and turns
        /// ForgetAll into a one-shot button that resets itself after wiping memory and markers.
        /// </summary>
        private void Awake()
        {
            _cfg = new ModConfig(Config);
            _multiplayer = new Multiplayer(_memory, _cfg, Logger);
            foreach (string key in Texts.InvalidLanguages())
            {
                Logger.LogWarning($"Translation '{key}' is incomplete; English is used for missing texts.");
            }

            _cfg.ForgetAll.SettingChanged += delegate
            {
                if (!_cfg.ForgetAll.Value)
                {
                    return;
                }

                // The memory is wiped only when a world is open, but markers are cleared either
                // way.
                if (_memory.WorldUid != 0)
                {
                    _memory.Forget();
                }
                _markers.Clear();
                // Resetting to false raises SettingChanged again, and the early return above
                // handles that re-entry.
                _cfg.ForgetAll.Value = false;
            };

            Logger.LogInfo($"{ModName} {Version} loaded. Press {_cfg.ToggleKey.Value} to toggle.");
        }

        private void Update()
        {
            if (_cfg.ToggleKey.Value.IsDown())
            {
                _cfg.Enabled.Value = !_cfg.Enabled.Value;
            }

            // The marker hotkey works only while tracking is enabled. Zeroing `_nextScan` makes
            // the next frame rescan, so markers follow at once instead of after ScanInterval.
            if (_cfg.MapMarkersKey.Value.IsDown() && _cfg.Enabled.Value)
            {
                _cfg.MapMarkers.Value = !_cfg.MapMarkers.Value;
                _nextScan = 0f;
                if (MessageHud.instance != null)
                {
                    string state = Texts.Get(_cfg.MapMarkers.Value ? "state_on" : "state_off");
                    MessageHud.instance.ShowMessage(
                        MessageHud.MessageType.TopLeft, Texts.Get("map_markers") + ": " + state);
                }
            }

            // Without a ZNet instance, an open memory is closed and per-world state cleared once.
            // A WorldUid of zero marks that nothing is open, so later frames only return.
            if (ZNet.instance == null)
            {
                if (_memory.WorldUid != 0)
                {
                    LeaveWorld();
                }
                return;
            }

            // The memory ticks every frame, independent of the scan interval.
            _memory.Tick(_cfg.Remember.Value);

            if (Time.time < _nextScan)
            {
                return;
            }
            // Example: with an interval of 2 and Time.time 10.3, the next scan runs at 12.3.
            _nextScan = Time.time + _cfg.ScanInterval.Value;
            Scan();
        }

        /// <summary>
        /// Saves or closes the open memory on shutdown according to the Remember setting.
        /// </summary>
        private void OnDestroy()
        {
            if (_memory.WorldUid != 0)
            {
                _memory.Close(_cfg.Remember.Value);
            }
        }

        /// <summary>
        /// Closes the memory and clears markers, pending notifications, multiplayer state and the
        /// nearby list. Every caller checks WorldUid first.
        /// </summary>
        private void LeaveWorld()
        {
            _memory.Close(_cfg.Remember.Value);
            _markers.Clear();
            _notifier.Clear();
            _multiplayer.Reset();
            _nearby.Clear();
        }

        private void Scan()
        {
            _nearby.Clear();

            // While disabled, markers and notifications are cleared. `_nearby` is already empty,
            // so OnGUI draws nothing.
            if (!_cfg.Enabled.Value)
            {
                _markers.Clear();
                _notifier.Clear();
                return;
            }


            Player player = Player.m_localPlayer;
            if (player == null || ZDOMan.instance == null || ZNetScene.instance == null)
            {
                return;
            }

            // A world UID of zero is treated as not yet known, and the scan waits.
            long worldUid = ZNet.instance.GetWorldUID();
            if (worldUid == 0)
            {
                return;
            }

            // Switching worlds closes the previous memory before opening the new one.
            if (worldUid != _memory.WorldUid)
            {
                if (_memory.WorldUid != 0)
                {
                    LeaveWorld();
                }
                _memory.Open(worldUid);
                _silent = true;
            }

            Vector3 playerPos = player.transform.position;
            DateTime now = ZNet.instance.GetTime();

            // These flags are reset first because Loaded is set only for live objects, and
            // GroupBlocked only for dead grouped spawners. A stale true would otherwise survive.
            foreach (SpawnRecord record in _memory.Records.Values)
            {
                record.Loaded = false;
                record.GroupBlocked = false;
            }
            _ownedTimers.Clear();

            // The order matters: BuildGroups and UpdateCreatureSpawner both read the
            // `_spawnerInfo` that this call fills.
            CollectSpawnerInfo();
            BuildGroups();

            foreach (KeyValuePair<CreatureSpawner, SpawnerInfo> entry in _spawnerInfo)
            {
                UpdateCreatureSpawner(entry.Key, entry.Value, playerPos, now);
            }

            // Spawn areas are found by a scene-wide search on every scan.
            foreach (SpawnArea area in FindObjectsByType<SpawnArea>(FindObjectsSortMode.None))
            {
                UpdateSpawnArea(area, playerPos);
            }

            // Records not matched by a live object this scan are either forgotten or described
            // from their stored data, with distance recomputed from their saved position.
            _forget.Clear();
            foreach (SpawnRecord record in _memory.Records.Values)
            {
                if (record.Loaded)
                {
                    continue;
                }

                record.Distance = Vector3.Distance(playerPos, record.Position);
                if (ShouldForget(record))
                {
                    _forget.Add(record.Key);
                    continue;
                }

                if (record.Kind == SpawnerKind.Creature)
                {
                    // With no live spawner passed, no blockers are computed, so a ready remembered
                    // spawner shows a plain ready status.
                    DescribeCreature(record, null, now, _silent);
                }
                else
                {
                    DescribeRememberedArea(record);
                }
            }

            // Records are removed after the enumeration above, and each removal marks the memory
            // for saving.
            foreach (string key in _forget)
            {
                _memory.Records.Remove(key);
                _memory.MarkDirty();
            }
            // `_silent` is cleared only after both live and remembered records have been
            // described.
            _silent = false;

            float range = _cfg.Range.Value;
            // Only loaded records reach `_nearby`. Remembered ones can appear on the map only.
            foreach (SpawnRecord record in _memory.Records.Values)
            {
                if (!record.Loaded || record.Distance > range || !IsShown(record))
                {
                    continue;
                }

                if (!_cfg.ShowNonRespawning.Value && record.IsDeadForever)
                {
                    continue;
                }
                _nearby.Add(record);
            }
            // Sorting by distance makes the list and the MaxLabels cap favour the closest
            // spawners.
            _nearby.Sort(delegate (SpawnRecord a, SpawnRecord b) { return a.Distance.CompareTo(b.Distance); });

            UpdateMap();
            // Runs after every spawn area has been updated, so `_ownedTimers` holds all of this
            // scan's owned timers.
            _multiplayer.Tick(_ownedTimers);

            // Notifications queued during the scan are shown, or dropped if notifications are off.
            if (_cfg.Notifications.Value)
            {
                _notifier.Flush(_cfg.NotifyPosition.Value);
            }
            else
            {
                _notifier.Clear();
            }
        }

        /// <summary>
        /// Only records not loaded this scan get here. Unloaded areas are dropped when
        /// RememberSpawnAreas is off. Example otherwise: a record at 20 m, memory loaded 30 s ago,
        /// zone ready, is forgotten, while one at 40 m is kept.
        /// </summary>
        private bool ShouldForget(SpawnRecord record)
        {
            if (record.Kind == SpawnerKind.Area && !_cfg.RememberSpawnAreas.Value)
            {
                return true;
            }

            return record.Distance < ForgetDistance
                && Time.time - _memory.LoadedAt > ForgetGraceSeconds
                && ZNetScene.instance.IsAreaReady(record.Position);
        }

        private bool IsShown(SpawnRecord record)
        {
            return record.Kind == SpawnerKind.Creature ? _cfg.ShowCreatureSpawners.Value : _cfg.ShowSpawnAreas.Value;
        }

        /// <summary>
        /// The key comes from kind and position, so a live object matches its stored record only at
        /// the same key. A new record is marked changed, so it is saved and queued for sharing.
        /// `created` lets the caller keep it silent.
        /// </summary>
        private SpawnRecord GetRecord(SpawnerKind kind, Vector3 position, out bool created)
        {
            string key = SpawnMemory.KeyFor(kind, position);
            SpawnRecord record;
            created = !_memory.Records.TryGetValue(key, out record);
            if (created)
            {
                record = new SpawnRecord { Key = key, Kind = kind, Position = position };
                _memory.Records[key] = record;
                ChangedFromLiveData(record);
            }
            return record;
        }

        /// <summary>
        /// Marks the memory for saving and adds the key to the multiplayer helper's Changed
        /// collection.
        /// </summary>
        private void ChangedFromLiveData(SpawnRecord record)
        {
            _memory.MarkDirty();
            _multiplayer.Changed.Add(record.Key);
        }

        /// <summary>
        /// Skips destroyed spawners, those without a ZDO and those without a creature prefab. A
        /// link to a creature ZDO that no longer exists counts as not alive.
        /// </summary>
        private void CollectSpawnerInfo()
        {
            _spawnerInfo.Clear();
            foreach (CreatureSpawner spawner in AllCreatureSpawners)
            {
                ZDO zdo = spawner != null ? CreatureSpawnerView(spawner)?.GetZDO() : null;
                if (zdo == null || spawner.m_creaturePrefab == null)
                {
                    continue;
                }

                ZDOConnection connection = zdo.GetConnection();
                ZDOID linkedCreature = zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.SpawnedGhost);
                _spawnerInfo[spawner] = new SpawnerInfo
                {
                    Zdo = zdo,
                    SpawnedBefore = connection != null && connection.m_type == ZDOExtraData.ConnectionType.SpawnedGhost,
                    Alive = !linkedCreature.IsNone() && ZDOMan.instance.GetZDO(linkedCreature) != null
                };
            }
        }

        /// <summary>
        /// A flood fill over spawners with the same group ID, where two join when their distance is
        /// at most the sum of their radii, transitively. Example: radius 5 at x=0, x=8 and x=17
        /// gives 8≤10 and 9≤10, so all three join even though the ends are 17 apart.
        /// </summary>
        private void BuildGroups()
        {
            _groups.Clear();
            foreach (CreatureSpawner spawner in _spawnerInfo.Keys)
            {
                // Only spawners with group settings start a group. Candidates joining it are not
                // checked for their own radius.
                if (_groups.ContainsKey(spawner) || spawner.m_spawnGroupRadius <= 0f || spawner.m_maxGroupSpawned < 1)
                {
                    continue;
                }

                var group = new List<CreatureSpawner> { spawner };
                var toVisit = new Stack<CreatureSpawner>();
                toVisit.Push(spawner);
                while (toVisit.Count > 0)
                {
                    CreatureSpawner current = toVisit.Pop();
                    foreach (CreatureSpawner other in _spawnerInfo.Keys)
                    {
                        if (group.Contains(other) || other.m_spawnGroupID != current.m_spawnGroupID)
                        {
                            continue;
                        }

                        float joinRange = current.m_spawnGroupRadius + other.m_spawnGroupRadius;
                        if (Vector3.Distance(current.transform.position, other.transform.position) <= joinRange)
                        {
                            group.Add(other);
                            toVisit.Push(other);
                        }
                    }
                }

                // Every member gets the same list instance, and the check above then skips it as a
                // start point.
                foreach (CreatureSpawner member in group)
                {
                    _groups[member] = group;
                }
            }
        }

        /// <summary>
        /// Live values are copied into the record only when one differs. Unchanged spawners
        /// therefore cause no save or share traffic each scan.
        /// </summary>
        private void UpdateCreatureSpawner(
            CreatureSpawner spawner, SpawnerInfo info, Vector3 playerPos, DateTime now)
        {
            SpawnRecord record = GetRecord(SpawnerKind.Creature, spawner.transform.position, out bool created);

            bool alive = info.Alive;
            // The alive time is read as ticks, and DescribeCreature later turns it into a
            // DateTime.
            long aliveTicks = info.Zdo.GetLong(ZDOVars.s_aliveTime, 0L);
            string prefabName = spawner.m_creaturePrefab.name;

            // A spawner counts as grouped only with its own group settings, even if it joined
            // another spawner's group.
            bool grouped = spawner.m_spawnGroupRadius > 0f && spawner.m_maxGroupSpawned >= 1 && _groups.ContainsKey(spawner);
            if (record.LastAliveTicks != aliveTicks
                || record.AliveLastSeen != alive
                || record.SpawnedBefore != info.SpawnedBefore
                || record.RespawnMinutes != spawner.m_respawnTimeMinuts
                || record.Grouped != grouped
                || record.Prefabs.Length != 1
                || record.Prefabs[0] != prefabName)
            {
                record.LastAliveTicks = aliveTicks;
                record.AliveLastSeen = alive;
                record.SpawnedBefore = info.SpawnedBefore;
                record.RespawnMinutes = spawner.m_respawnTimeMinuts;
                record.Grouped = grouped;
                record.Prefabs = new string[] { prefabName };
                ChangedFromLiveData(record);
            }

            // Group counts are only needed for a dead grouped spawner, to decide whether the group
            // cap blocks it.
            if (grouped && !alive)
            {
                int groupAlive = 0;
                int groupFilling = 0;
                foreach (CreatureSpawner member in _groups[spawner])
                {
                    SpawnerInfo memberInfo = _spawnerInfo[member];
                    if (memberInfo.Alive)
                    {
                        groupAlive++;
                    }
                    if (memberInfo.SpawnedBefore)
                    {
                        groupFilling++;
                    }
                }
                int groupMax = spawner.m_maxGroupSpawned;
                record.GroupAlive = groupAlive;
                record.GroupMax = groupMax;
                // Example with max 2, one alive and two that spawned before: with respawn 0 the
                // group is blocked (2≥2); with respawn 20 it is not (1<2).
                record.GroupBlocked = spawner.m_respawnTimeMinuts <= 0f
                    ? groupFilling >= groupMax || groupAlive >= groupMax
                    : groupAlive >= groupMax;
            }

            record.Loaded = true;
            record.Distance = Vector3.Distance(playerPos, record.Position);

            // Fires only when the stored previous state is false and the spawner is now alive.
            if (alive && record.PreviousAlive == false && _cfg.NotifyRespawn.Value)
            {
                _notifier.Add("notify_respawned", CreatureName(prefabName), record.Distance);
            }
            record.PreviousAlive = alive;

            // New records and silent scans do not produce ready notifications.
            DescribeCreature(record, spawner, now, created || _silent);
        }

        /// <summary>
        /// Checks run in order: alive, dead with no respawn, timer still running, group blocked,
        /// then live blockers. SilentOnce silences one call and is then consumed.
        /// </summary>
        private void DescribeCreature(SpawnRecord record, CreatureSpawner live, DateTime now, bool silent)
        {
            silent |= record.SilentOnce;
            record.SilentOnce = false;

            record.Title = CreatureName(record.Prefabs.Length > 0 ? record.Prefabs[0] : "?");

            if (record.AliveLastSeen)
            {
                record.Status = Texts.Get(record.Loaded ? "alive" : "alive_last_seen");
                record.State = SpawnState.Alive;
                return;
            }

            if (record.RespawnMinutes <= 0f && record.SpawnedBefore)
            {
                record.Status = Texts.Get("dead_no_respawn");
                record.State = SpawnState.Inactive;
                return;
            }

            if (record.RespawnMinutes > 0f && record.SpawnedBefore)
            {
                // Example: a 20-minute respawn with the last alive time 1000 s ago leaves
                // 1200−1000 = 200 seconds, shown as 3:20.
                double seconds = record.RespawnMinutes * 60.0 - (now - new DateTime(record.LastAliveTicks)).TotalSeconds;
                if (seconds > 0.0)
                {
                    record.Status = Texts.Get("respawns_in", FormatTime(seconds));
                    record.State = SpawnState.Waiting;
                    // Clearing NotifiedReady while waiting lets the next ready moment notify
                    // again.
                    if (record.NotifiedReady)
                    {
                        record.NotifiedReady = false;
                        _memory.MarkDirty();
                    }
                    return;
                }

                // NotifiedReady is set even when no notification is sent, so a silent scan does
                // not cause a late one. Only ungrouped, shown spawners beyond Range notify.
                if (!record.NotifiedReady)
                {
                    record.NotifiedReady = true;
                    _memory.MarkDirty();
                    if (!silent && !record.Grouped && _cfg.NotifyReadyFar.Value
                        && record.Distance > _cfg.Range.Value && IsShown(record))
                    {
                        _notifier.Add("notify_ready", record.Title, record.Distance);
                    }
                }
            }

            // Spawners that never spawned skip the timer and also arrive here.
            if (record.GroupBlocked)
            {
                record.Status = Texts.Get("group_blocked", record.GroupAlive, record.GroupMax);
                record.State = SpawnState.Inactive;
                return;
            }

            // Blockers need the live spawner. Remembered records get an empty list.
            List<string> blockers = live != null ? CreatureSpawnerBlockers(live, record.Distance) : new List<string>();
            record.Status = blockers.Count == 0
                ? Texts.Get("ready")
                : Texts.Get("ready_blocked", string.Join(", ", blockers.ToArray()));
            // Ready but blocked counts as Waiting for colouring.
            record.State = blockers.Count == 0 ? SpawnState.Ready : SpawnState.Waiting;
        }

        /// <summary>
        /// Each unmet condition adds one localized text. Noise is only checked once the player is
        /// within trigger distance, and an empty global key means no requirement.
        /// </summary>
        private static List<string> CreatureSpawnerBlockers(CreatureSpawner spawner, float distance)
        {
            var blockers = new List<string>();
            Vector3 position = spawner.transform.position;

            if (!spawner.m_spawnAtDay && EnvMan.IsDay())
            {
                blockers.Add(Texts.Get("wait_night"));
            }
            if (!spawner.m_spawnAtNight && EnvMan.IsNight())
            {
                blockers.Add(Texts.Get("wait_day"));
            }
            if (!spawner.m_spawnInPlayerBase && EffectArea.IsPointInsideArea(position, EffectArea.Type.PlayerBase, 0f) != null)
            {
                blockers.Add(Texts.Get("player_base"));
            }
            if (distance > spawner.m_triggerDistance)
            {
                blockers.Add(Texts.Get("get_within", spawner.m_triggerDistance.ToString("0")));
            }
            else if (spawner.m_triggerNoise > 0f)
            {
                blockers.Add(Texts.Get("needs_noise"));
            }

            List<string> globals = ZoneSystem.instance != null ? ZoneSystem.instance.GetGlobalKeys() : null;
            if (globals != null)
            {
                if (spawner.m_requiredGlobalKey != "" && !globals.Contains(spawner.m_requiredGlobalKey))
                {
                    blockers.Add(Texts.Get("needs_progress"));
                }
                if (spawner.m_blockingGlobalKey != "" && globals.Contains(spawner.m_blockingGlobalKey))
                {
                    blockers.Add(Texts.Get("disabled_progress"));
                }
            }

            return blockers;
        }

        /// <summary>
        /// Areas whose network view is missing or invalid are skipped before any record is created.
        /// </summary>
        private void UpdateSpawnArea(SpawnArea area, Vector3 playerPos)
        {
            ZNetView view = SpawnAreaView(area);
            if (view == null || !view.IsValid())
            {
                return;
            }

            SpawnRecord record = GetRecord(SpawnerKind.Area, area.transform.position, out bool created);

            string[] prefabs = area.m_prefabs
                .Where(p => p.m_prefab != null)
                .Select(p => p.m_prefab.name)
                .Distinct()
                .ToArray();
            // Names are compared in order, so a reordered prefab list also counts as a change.
            if (!prefabs.SequenceEqual(record.Prefabs))
            {
                record.Prefabs = prefabs;
                ChangedFromLiveData(record);
            }

            record.Loaded = true;
            record.Distance = Vector3.Distance(playerPos, record.Position);
            record.Title = AreaTitle(record);

            CountInstances(area, out int near, out int total);
            string counts = Texts.Get("counts", near, area.m_maxNear, total, area.m_maxTotal);

            // This client can read the timer itself only when it owns the area and a player is
            // within the area's trigger distance. That timer is then shared through
            // `_ownedTimers`, while non-owners ask the multiplayer helper.
            bool ownExpiring = view.IsOwner()
                && Player.IsPlayerInRange(area.transform.position, area.m_triggerDistance);
            float secondsLeft = 0f;
            bool known = false;
            if (ownExpiring)
            {
                // The remaining time is the interval minus the elapsed spawn timer, floored at
                // zero. Example: interval 30 with timer 26 gives 4 seconds, which the state below
                // marks as ready.
                secondsLeft = Mathf.Max(0f, area.m_spawnIntervalSec - SpawnAreaTimer(area));
                known = true;
                _ownedTimers.Add(new KeyValuePair<string, float>(record.Key, secondsLeft));
            }
            else if (!view.IsOwner())
            {
                known = _multiplayer.TryGetTimer(record.Key, out secondsLeft);
            }

            // A full area shows as full whatever its timer says.
            if (near >= area.m_maxNear || total >= area.m_maxTotal)
            {
                record.Status = Texts.Get("full", counts);
                record.State = SpawnState.Alive;
            }
            else if (known)
            {
                record.Status = Texts.Get("next_in", FormatTime(secondsLeft), counts);
                record.State = secondsLeft <= 4f ? SpawnState.Ready : SpawnState.Waiting;
            }
            else if (!view.IsOwner())
            {
                record.Status = Texts.Get("other_owner", counts);
                record.State = SpawnState.Inactive;
            }
            else
            {
                record.Status = Texts.Get("too_far", counts);
                record.State = SpawnState.Inactive;
            }
        }

        /// <summary>
        /// Remembered areas keep a title but no status, since counts and timers need the live
        /// object.
        /// </summary>
        private void DescribeRememberedArea(SpawnRecord record)
        {
            record.Title = AreaTitle(record);
            record.Status = "";
            record.State = SpawnState.Inactive;
        }

        /// <summary>
        /// Counts untamed creatures from the area's prefabs by horizontal distance. A creature
        /// counts in both totals when it lies inside both radii.
        /// </summary>
        private static void CountInstances(SpawnArea area, out int near, out int total)
        {
            near = 0;
            total = 0;
            Vector3 position = area.transform.position;
            foreach (BaseAI ai in BaseAI.BaseAIInstances)
            {
                if (ai == null || !IsFromArea(area, ai.gameObject))
                {
                    continue;
                }

                float distance = Utils.DistanceXZ(ai.transform.position, position);
                if (distance < area.m_nearRadius)
                {
                    near++;
                }
                if (distance < area.m_farRadius)
                {
                    total++;
                }
            }
        }

        /// <summary>
        /// Matching is by name prefix, as Unity clones keep the prefab name as the start of theirs.
        /// Any untamed creature of such a prefab counts, wherever it came from.
        /// </summary>
        private static bool IsFromArea(SpawnArea area, GameObject go)
        {
            Character character = go.GetComponent<Character>();
            if (character != null && character.IsTamed())
            {
                return false;
            }
            foreach (SpawnArea.SpawnData data in area.m_prefabs)
            {
                if (data.m_prefab != null && go.name.StartsWith(data.m_prefab.name, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Duplicates are removed after localization, so two prefabs with the same display name
        /// appear once.
        /// </summary>
        private string AreaTitle(SpawnRecord record)
        {
            string names = record.Prefabs.Length > 0
                ? string.Join(", ", record.Prefabs.Select(CreatureName).Distinct().ToArray())
                : "?";
            return Texts.Get("spawner", names);
        }

        /// <summary>
        /// Falls back to the prefab name when no Character prefab or Localization is found. That
        /// fallback is cached too until the language changes.
        /// </summary>
        private string CreatureName(string prefabName)
        {
            string language = Texts.CurrentLanguage();
            if (language != _namesLanguage)
            {
                _names.Clear();
                _namesLanguage = language;
            }

            string name;
            if (_names.TryGetValue(prefabName, out name))
            {
                return name;
            }

            name = prefabName;
            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
            Character character = prefab != null ? prefab.GetComponent<Character>() : null;
            if (character != null && Localization.instance != null)
            {
                name = Localization.instance.Localize(character.m_name);
            }
            _names[prefabName] = name;
            return name;
        }

        /// <summary>
        /// Rounds up, so 0.2 s shows 0:01. Example: 3725.4 s becomes 3726 and shows as 1:02:06.
        /// </summary>
        private static string FormatTime(double seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(Math.Ceiling(seconds));
            return time.TotalHours >= 1
                ? string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds)
                : string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
        }

        /// <summary>
        /// Unloaded records appear only with MapRemembered. When markers are off, Sync still runs
        /// with an empty list.
        /// </summary>
        private void UpdateMap()
        {
            _mapRecords.Clear();
            if (_cfg.MapMarkers.Value)
            {
                foreach (SpawnRecord record in _memory.Records.Values)
                {
                    if (!IsShown(record))
                    {
                        continue;
                    }
                    if (record.IsDeadForever && !_cfg.MapNonRespawning.Value)
                    {
                        continue;
                    }
                    if (record.Loaded || _cfg.MapRemembered.Value)
                    {
                        _mapRecords.Add(record);
                    }
                }
            }
            _markers.Sync(_mapRecords, _cfg.MapText.Value);
        }

        /// <summary>
        /// With the map open only the toggles are drawn. Labels and the list are hidden behind
        /// inventory and menu.
        /// </summary>
        private void OnGUI()
        {
            if (!_cfg.Enabled.Value || Player.m_localPlayer == null)
            {
                return;
            }
            EnsureStyles();

            if (Minimap.IsOpen())
            {
                if (_cfg.MapToggles.Value)
                {
                    DrawMapToggles();
                }
                return;
            }

            if (_nearby.Count == 0 || InventoryGui.IsVisible() || Menu.IsVisible())
            {
                return;
            }

            if (_cfg.ShowLabels.Value)
            {
                DrawLabels();
            }
            if (_cfg.ShowList.Value)
            {
                DrawList();
            }
        }

        /// <summary>
        /// Styles are built lazily inside OnGUI, since GUI.skin may only be used there.
        /// </summary>
        private void EnsureStyles()
        {
            if (_labelStyle != null)
            {
                return;
            }
            _labelStyle = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontStyle = FontStyle.Bold,
                richText = true,
                wordWrap = false
            };
            _listStyle = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = false };
            _toggleStyle = new GUIStyle(GUI.skin.toggle) { fontSize = 14 };
        }

        /// <summary>
        /// The box is as wide as the longer label plus 24 px. The second toggle is disabled while
        /// markers are off, and any change forces a rescan.
        /// </summary>
        private void DrawMapToggles()
        {
            string markersLabel = " " + Texts.Get("map_markers");
            string rememberedLabel = " " + Texts.Get("map_remembered");
            float width = Mathf.Max(
                _toggleStyle.CalcSize(new GUIContent(markersLabel)).x,
                _toggleStyle.CalcSize(new GUIContent(rememberedLabel)).x) + 24f;

            float x = _cfg.MapTogglesX.Value;
            float y = _cfg.MapTogglesY.Value;
            GUI.Box(new Rect(x, y, width, 58f), GUIContent.none);

            bool markers = GUI.Toggle(new Rect(x + 8f, y + 6f, width - 12f, 22f), _cfg.MapMarkers.Value, markersLabel, _toggleStyle);
            if (markers != _cfg.MapMarkers.Value)
            {
                _cfg.MapMarkers.Value = markers;
                _nextScan = 0f;
            }

            GUI.enabled = markers;
            bool remembered = GUI.Toggle(new Rect(x + 8f, y + 30f, width - 12f, 22f), _cfg.MapRemembered.Value, rememberedLabel, _toggleStyle);
            GUI.enabled = true;
            if (remembered != _cfg.MapRemembered.Value)
            {
                _cfg.MapRemembered.Value = remembered;
                _nextScan = 0f;
            }
        }

        /// <summary>
        /// Walks `_nearby` nearest first. MaxLabels counts only labels actually drawn, so skipped
        /// ones free a slot for farther records.
        /// </summary>
        private void DrawLabels()
        {
            Camera cam = Utils.GetMainCamera();
            if (cam == null)
            {
                return;
            }

            _placedLabels.Clear();
            float range = _cfg.Range.Value;
            bool fade = _cfg.FadeWithDistance.Value;
            int shown = 0;

            foreach (SpawnRecord record in _nearby)
            {
                if (shown >= _cfg.MaxLabels.Value)
                {
                    break;
                }

                Vector3 screen = cam.WorldToScreenPoint(record.Position + Vector3.up * _cfg.LabelHeight.Value);
                // A non-positive depth means the point is behind the camera.
                if (screen.z <= 0f)
                {
                    continue;
                }

                // Example: font 16, range 50, distance 25 gives t 0.5, size round(16×0.875) = 14
                // and alpha 0.725.
                float t = Mathf.Clamp01(record.Distance / range);
                float alpha = fade ? Mathf.Lerp(1f, 0.45f, t) : 1f;
                int size = Mathf.Max(8, Mathf.RoundToInt(_cfg.LabelFontSize.Value * (fade ? Mathf.Lerp(1f, 0.75f, t) : 1f)));
                _labelStyle.fontSize = size;

                string text = $"{record.Title} <size={Mathf.Max(7, size - 2)}>({record.Distance:0} m)</size>\n"
                    + "<color=#" + ColorUtility.ToHtmlStringRGB(Colors.For(record.State)) + ">" + record.Status + "</color>";
                Vector2 content = _labelStyle.CalcSize(new GUIContent(text));
                // GUI coordinates run from the top, so the screen y is flipped.
                Rect rect = new Rect(
                    screen.x - content.x / 2f - 4f,
                    Screen.height - screen.y - content.y / 2f,
                    content.x + 8f,
                    content.y);

                if (rect.xMax < 0f || rect.x > Screen.width || rect.yMax < 0f || rect.y > Screen.height)
                {
                    continue;
                }
                if (_cfg.AvoidOverlap.Value && !FindFreeSpot(ref rect))
                {
                    continue;
                }

                _placedLabels.Add(rect);
                DrawShadowed(rect, text, _labelStyle, alpha);
                shown++;
            }
        }

        /// <summary>
        /// Up to six tries, each moving the label up by 60% of its height. On failure it returns
        /// false and the label is skipped, its rect already moved.
        /// </summary>
        private bool FindFreeSpot(ref Rect rect)
        {
            for (int i = 0; i < 6; i++)
            {
                bool overlaps = false;
                foreach (Rect placed in _placedLabels)
                {
                    if (placed.Overlaps(rect))
                    {
                        overlaps = true;
                        break;
                    }
                }
                if (!overlaps)
                {
                    return true;
                }
                rect.y -= rect.height * 0.6f;
            }
            return false;
        }

        /// <summary>
        /// The list is right-aligned by the widest line plus 8 px. The header hint uses a size
        /// three smaller, at least 7.
        /// </summary>
        private void DrawList()
        {
            _listStyle.fontSize = _cfg.ListFontSize.Value;
            float lineHeight = _cfg.ListFontSize.Value + 6f;
            int count = Mathf.Min(_cfg.ListSize.Value, _nearby.Count);

            string header = $"<b>{Texts.Get("list_title")}</b> <size={Mathf.Max(7, _cfg.ListFontSize.Value - 3)}>({Texts.Get("list_hint", _cfg.ToggleKey.Value)})</size>";
            var lines = new List<string>(count + 1) { header };
            for (int i = 0; i < count; i++)
            {
                SpawnRecord record = _nearby[i];
                lines.Add(string.Format("{0,4:0} m  {1}: <color=#{2}>{3}</color>",
                    record.Distance, record.Title, ColorUtility.ToHtmlStringRGB(Colors.For(record.State)), record.Status));
            }

            float width = 0f;
            foreach (string line in lines)
            {
                width = Mathf.Max(width, _listStyle.CalcSize(new GUIContent(line)).x);
            }
            width += 8f;

            float x = Screen.width - width - _cfg.ListOffsetRight.Value;
            float y = _cfg.ListOffsetTop.Value;
            foreach (string line in lines)
            {
                DrawShadowed(new Rect(x, y, width, lineHeight), line, _listStyle, 1f);
                y += lineHeight;
            }
        }

        /// <summary>
        /// The shadow is drawn 1 px down-right in black at 85% of alpha, with colour tags removed
        /// so it stays black. GUI.color is restored afterwards.
        /// </summary>
        private static void DrawShadowed(Rect rect, string text, GUIStyle style, float alpha)
        {
            Color previous = GUI.color;

            GUI.color = new Color(0f, 0f, 0f, 0.85f * alpha);
            GUI.Label(new Rect(rect.x + 1f, rect.y + 1f, rect.width, rect.height), StripColors(text), style);

            GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.Label(rect, text, style);

            GUI.color = previous;
        }

        /// <summary>
        /// Removes only opening and closing colour tags. Size and bold tags remain.
        /// </summary>
        private static string StripColors(string text)
        {
            return System.Text.RegularExpressions.Regex.Replace(text, @"</?color[^>]*>", "");
        }
    }
}
