/*
 * Shares spawner knowledge between players over routed RPCs. It sends short-lived nest timers
 * every 2 seconds, changed spawn records every 10 seconds, and the full record set on request.
 * Tick drives all sending and must be called repeatedly; it registers handlers once per ZRoutedRpc
 * instance and sends one request for other players' records after each Reset. Every package starts
 * with a protocol, session token and world id header, and receivers drop packages from themselves,
 * another world or another protocol. Received timers are kept in Timers, and received records are
 * merged into SpawnMemory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;

namespace SpawnTracker
{
    /// <summary>
    /// Remaining is in the same seconds as Time.time; ReceivedAt is the local Time.time on arrival.
    /// </summary>
    internal class SharedTimer
    {
        public float Remaining;
        public float ReceivedAt;
    }

    // Optional sharing between people who have SpawnTracker. No server install needed:
    // packages travel through the game's own routed RPC between connected players.
    internal class Multiplayer
    {
        private const string TimersRpc = "ixnerex.SpawnTracker.Timers";
        private const string RecordsRpc = "ixnerex.SpawnTracker.Records";
        private const string RequestRpc = "ixnerex.SpawnTracker.Request";
        private const int Protocol = 1;
        private const int RecordsPerPackage = 100;
        private const float TimersInterval = 2f;
        private const float RecordsInterval = 10f;
        /// <summary>
        /// Shared timers older than this many seconds are ignored, so a sender that stops sending
        /// drops out within 6 s.
        /// </summary>
        public const float TimerMaxAge = 6f;

        private readonly SpawnMemory _memory;
        private readonly ModConfig _cfg;
        private readonly ManualLogSource _log;
        // Unique per session so our own messages are recognised and ignored.
        private readonly long _token = DateTime.UtcNow.Ticks ^ UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        private ZRoutedRpc _registeredOn;
        private bool _requested;
        private float _nextTimers;
        private float _nextRecords;
        public readonly Dictionary<string, SharedTimer> Timers = new Dictionary<string, SharedTimer>();
        /// <summary>
        /// Holds the keys whose records go out in the next records batch; it is emptied at each
        /// records interval.
        /// </summary>
        public readonly HashSet<string> Changed = new HashSet<string>();

        public Multiplayer(SpawnMemory memory, ModConfig cfg, ManualLogSource log)
        {
            _memory = memory;
            _cfg = cfg;
            _log = log;
        }

        /// <summary>
        /// Clears received timers and pending changes, and re-arms the one-time request for other
        /// players' records.
        /// </summary>
        public void Reset()
        {
            Timers.Clear();
            Changed.Clear();
            _requested = false;
        }

        public bool TryGetTimer(string key, out float remaining)
        {
            remaining = 0f;
            if (!_cfg.ReceiveShared.Value || !Timers.TryGetValue(key, out SharedTimer shared))
            {
                return false;
            }

            // For example, 30 s received at time 100 reads as 26 s at time 104, and at 107 it is
            // past TimerMaxAge and ignored. The result never goes below 0.
            float age = Time.time - shared.ReceivedAt;
            if (age > TimerMaxAge)
            {
                return false;
            }

            remaining = Mathf.Max(0f, shared.Remaining - age);
            return true;
        }

        public void Tick(List<KeyValuePair<string, float>> ownedTimers)
        {
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            // Nothing happens until both networking objects exist and a world id is known, because
            // the header carries that id.
            if (rpc == null || ZNet.instance == null || _memory.WorldUid == 0L)
            {
                return;
            }

            Register(rpc);

            // The request is sent once per Reset. If ReceiveShared is off at that moment, no
            // request goes out until the next Reset.
            if (!_requested)
            {
                _requested = true;
                if (_cfg.ReceiveShared.Value)
                {
                    rpc.InvokeRoutedRPC(ZRoutedRpc.Everybody, RequestRpc, Header());
                }
            }

            // True when more than one player is connected; with only ourselves, the periodic sends
            // are skipped.
            bool inWorld = ZNet.instance.GetNrOfPlayers() > 1;

            if (Time.time >= _nextTimers)
            {
                _nextTimers = Time.time + TimersInterval;
                if (inWorld && _cfg.ShareNestTimers.Value && ownedTimers.Count > 0)
                {
                    rpc.InvokeRoutedRPC(ZRoutedRpc.Everybody, TimersRpc, PackTimers(ownedTimers));
                }
            }

            if (Time.time >= _nextRecords)
            {
                _nextRecords = Time.time + RecordsInterval;
                if (inWorld && _cfg.ShareDiscoveries.Value && Changed.Count > 0)
                {
                    List<SpawnRecord> batch = Changed.Where(_memory.Records.ContainsKey)
                        .Select(k => _memory.Records[k]).ToList();
                    SendRecords(rpc, ZRoutedRpc.Everybody, batch);
                }
                // Emptied even when nothing was sent, so changes made while sharing was off or
                // nobody else was present are not sent later.
                Changed.Clear();
            }
        }

        private void Register(ZRoutedRpc rpc)
        {
            if (_registeredOn == rpc)
            {
                return;
            }
            _registeredOn = rpc;

            // The sender id is only needed to answer a request, so the other two handlers ignore
            // it.
            rpc.Register<ZPackage>(TimersRpc, (sender, pkg) => Safe(() => OnTimers(pkg)));
            rpc.Register<ZPackage>(RecordsRpc, (sender, pkg) => Safe(() => OnRecords(pkg)));
            rpc.Register<ZPackage>(RequestRpc, (sender, pkg) => Safe(() => OnRequest(sender, pkg)));
        }

        // A malformed package from another mod version must never break the receiver.
        private void Safe(Action action)
        {
            // An exception partway through leaves whatever was already applied in place, such as
            // records merged before the bad one.
            try { action(); }
            catch (Exception e) { _log.LogWarning("Ignored a malformed message from another player: " + e.Message); }
        }

        private ZPackage Header()
        {
            ZPackage pkg = new ZPackage();
            pkg.Write(Protocol);
            pkg.Write(_token);
            pkg.Write(_memory.WorldUid);
            return pkg;
        }

        /// <summary>
        /// Reads in the order Header writes: protocol, token, then world. A protocol mismatch stops
        /// reading at once.
        /// </summary>
        private bool ReadHeader(ZPackage pkg)
        {
            if (pkg.ReadInt() != Protocol)
            {
                return false;
            }
            long sender = pkg.ReadLong();
            long world = pkg.ReadLong();
            // Rejects our own packages, packages from another world, and every package while our
            // world id is 0.
            return sender != _token && world == _memory.WorldUid && _memory.WorldUid != 0L;
        }

        private ZPackage PackTimers(List<KeyValuePair<string, float>> timers)
        {
            ZPackage pkg = Header();
            pkg.Write(timers.Count);
            foreach (KeyValuePair<string, float> timer in timers)
            {
                pkg.Write(timer.Key);
                pkg.Write(timer.Value);
            }
            return pkg;
        }

        private void OnTimers(ZPackage pkg)
        {
            if (!ReadHeader(pkg) || !_cfg.ReceiveShared.Value)
            {
                return;
            }

            int count = pkg.ReadInt();
            for (int i = 0; i < count; i++)
            {
                string key = pkg.ReadString();
                float remaining = pkg.ReadSingle();
                // Each key is overwritten with the latest value and time; entries are only removed
                // by Reset.
                Timers[key] = new SharedTimer { Remaining = remaining, ReceivedAt = Time.time };
            }
        }

        private void OnRequest(long sender, ZPackage pkg)
        {
            if (!ReadHeader(pkg) || !_cfg.ShareDiscoveries.Value || _registeredOn == null)
            {
                return;
            }
            // Answers only the requester, with every remembered record, split into packages by
            // SendRecords.
            SendRecords(_registeredOn, sender, _memory.Records.Values.ToList());
        }

        private void SendRecords(ZRoutedRpc rpc, long target, List<SpawnRecord> records)
        {
            // Splits records into packages of 100, so 250 records go out as 100, 100 and 50. An
            // empty list sends nothing.
            for (int start = 0; start < records.Count; start += RecordsPerPackage)
            {
                int count = Math.Min(RecordsPerPackage, records.Count - start);
                ZPackage pkg = Header();
                pkg.Write(count);
                for (int i = start; i < start + count; i++)
                {
                    // The field order here must match OnRecords exactly, because ZPackage carries
                    // no field names.
                    SpawnRecord r = records[i];
                    pkg.Write(r.Key);
                    pkg.Write((int)r.Kind);
                    pkg.Write(string.Join("|", r.Prefabs));
                    pkg.Write(r.Position);
                    pkg.Write(r.RespawnMinutes);
                    pkg.Write(r.LastAliveTicks);
                    pkg.Write(r.AliveLastSeen);
                    pkg.Write(r.SpawnedBefore);
                    pkg.Write(r.Grouped);
                }
                rpc.InvokeRoutedRPC(target, RecordsRpc, pkg);
            }
        }

        private void OnRecords(ZPackage pkg)
        {
            if (!ReadHeader(pkg) || !_cfg.ReceiveShared.Value)
            {
                return;
            }

            int count = pkg.ReadInt();
            for (int i = 0; i < count; i++)
            {
                SpawnRecord record = new SpawnRecord { Key = pkg.ReadString(), Kind = (SpawnerKind)pkg.ReadInt() };
                string prefabs = pkg.ReadString();
                // An empty string gives an empty array, whereas Split would return one empty name.
                record.Prefabs = prefabs.Length > 0 ? prefabs.Split('|') : new string[0];
                record.Position = pkg.ReadVector3();
                record.RespawnMinutes = pkg.ReadSingle();
                record.LastAliveTicks = pkg.ReadLong();
                record.AliveLastSeen = pkg.ReadBool();
                record.SpawnedBefore = pkg.ReadBool();
                record.Grouped = pkg.ReadBool();
                Merge(record);
            }
        }

        // Only when we have nothing, or what they send is newer/more useful than ours.
        private void Merge(SpawnRecord incoming)
        {
            // Shared area records are dropped when spawn areas are not to be remembered.
            if (incoming.Kind == SpawnerKind.Area && !_cfg.RememberSpawnAreas.Value)
            {
                return;
            }

            if (!_memory.Records.TryGetValue(incoming.Key, out SpawnRecord existing))
            {
                incoming.SilentOnce = true;
                _memory.Records[incoming.Key] = incoming;
                _memory.MarkDirty();
                return;
            }

            // A record whose zone is loaded is kept up to date by live scanning and is never
            // overwritten by shared data.
            if (existing.Loaded)
            {
                return;
            }

            bool newer = incoming.LastAliveTicks > existing.LastAliveTicks;
            bool usefulLearning = incoming.SpawnedBefore && !existing.SpawnedBefore;
            if (!newer && !usefulLearning)
            {
                return;
            }

            // When only usefulLearning holds, LastAliveTicks and AliveLastSeen stay ours, while
            // the fields below are still taken from the sender.
            if (newer)
            {
                existing.LastAliveTicks = incoming.LastAliveTicks;
                existing.AliveLastSeen = incoming.AliveLastSeen;
            }
            existing.SpawnedBefore = incoming.SpawnedBefore;
            existing.RespawnMinutes = incoming.RespawnMinutes;
            existing.Grouped = incoming.Grouped;
            // An empty prefab list from the sender keeps our own names.
            if (incoming.Prefabs.Length > 0)
            {
                existing.Prefabs = incoming.Prefabs;
            }
            _memory.MarkDirty();
        }
    }
}
