using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using UnityEngine;

namespace SpawnTracker
{
    // World-scoped memory of the triggers we have graded.
    //
    // Those live on LocationProxy instances, and a LocationProxy is a global
    // prefab that only exists while something is near it, so the proxies
    // themselves cannot be the memory. This is what lets buildings that do not
    // respawn be shown as "Depleted" from the first Period instead of being
    // invisible for as long as nobody is close enough to have that instance
    // loaded.
    //
    // The world uid is in the filename.
    internal class SpawnMemory
    {
        private const float SaveDelay = 10f;

        private string _file;
        private bool _dirty;
        private float _saveAt;

        public readonly Dictionary<string, SpawnRecord> Records = new Dictionary<string, SpawnRecord>();
        public long WorldUid { get; private set; }

        // Shortly after a world is opened the game is still spawning what it
        // is about to spawn, and an empty area then is the gap good ground is
        // preferred for rather than a fact about the generation. A record
        // formed inside this window does not get the benefit of the doubt, so
        // an unfilled Preferred Seed spot from yesterday is not dragged back
        // to blue just because the game has a second to catch up.
        public float LoadedAt { get; private set; }

        // One spawner per triggering object, for as long as its position does not
        // change. Two spawners at one spot would both grade that spot every
        // Period and show two circles on it. Rounded to half a metre across
        // and a metre up so a restart that repositions an instance by a
        // centimetre counts as the same one.
        public static string KeyFor(SpawnerKind kind, Vector3 pos)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}:{3}",
                kind == SpawnerKind.Creature ? "C" : "A",
                Mathf.RoundToInt(pos.x * 2f),
                Mathf.RoundToInt(pos.y),
                Mathf.RoundToInt(pos.z * 2f));
        }

        public void Open(long worldUid)
        {
            Records.Clear();
            WorldUid = worldUid;
            // Starts the settling window that LoadedAt measures; it is reset on every open, so
            // reopening a world restarts it.
            LoadedAt = Time.time;
            _dirty = false;
            _file = Path.Combine(Path.Combine(Paths.ConfigPath, "SpawnTracker"), "world_" + worldUid + ".tsv");

            if (!File.Exists(_file)) return;

            foreach (string line in File.ReadAllLines(_file))
            {
                SpawnRecord rec = Parse(line);
                // Assigning by key means a repeated key keeps the last line read instead of
                // throwing.
                if (rec != null) Records[rec.Key] = rec;
            }
        }

        public void Close(bool save)
        {
            // Records are cleared even when save is false, so any changes not yet written are
            // dropped.
            if (save) Save();
            Records.Clear();
            WorldUid = 0;
            _file = null;
        }

        public void MarkDirty()
        {
            // Grouped updates come by the dozen on a fresh world. Writing the
            // whole file for each one would make opening the map the expensive
            // part; a flat every ten seconds is enough and is still well inside
            // the loss an unexpected quit is allowed to cost.
            if (!_dirty) _saveAt = Time.time + SaveDelay;
            _dirty = true;
        }

        // Called every frame the map is up. Nothing to do when nothing changed.
        public void Tick(bool save)
        {
            if (_dirty && save && Time.time >= _saveAt) Save();
        }

        public void Save()
        {
            // Does nothing before Open or after Close, when no file path is set.
            if (_file == null || !_dirty) return;

            // Cleared before writing, so a change made while the file is being written marks the
            // memory dirty again and is picked up by the next save.
            _dirty = false;
            Directory.CreateDirectory(Path.GetDirectoryName(_file));

            var lines = new List<string>(Records.Count);
            foreach (SpawnRecord rec in Records.Values) lines.Add(Format(rec));

            // Write then move, so a crash mid-write cannot leave a file that
            // drops every record behind one bad line.
            string tmp = _file + ".tmp";
            File.WriteAllLines(tmp, lines.ToArray());
            // File.Move will not overwrite an existing target, so the old file has to be removed
            // first.
            if (File.Exists(_file)) File.Delete(_file);
            File.Move(tmp, _file);
        }

        public void Forget()
        {
            Records.Clear();
            // Forced dirty so the save writes an empty file instead of returning early, and the
            // cleared records do not come back on the next open.
            _dirty = true;
            Save();
        }

        private static string Format(SpawnRecord r)
        {
            return string.Join("\t", new[]
            {
                r.Key,
                r.Kind == SpawnerKind.Creature ? "C" : "A",
                string.Join("|", r.Prefabs),
                r.Position.x.ToString("R", CultureInfo.InvariantCulture),
                r.Position.y.ToString("R", CultureInfo.InvariantCulture),
                r.Position.z.ToString("R", CultureInfo.InvariantCulture),
                r.RespawnMinutes.ToString("R", CultureInfo.InvariantCulture),
                r.LastAliveTicks.ToString(CultureInfo.InvariantCulture),
                r.AliveLastSeen ? "1" : "0",
                r.SpawnedBefore ? "1" : "0",
                r.NotifiedReady ? "1" : "0",
                r.Grouped ? "1" : "0"
            });
        }

        private static SpawnRecord Parse(string line)
        {
            string[] t = line.Split('\t');
            // Eleven fields are required, since the twelfth (grouped) is optional; a shorter line
            // is skipped rather than failing the whole load, so one damaged line costs only its
            // own record.
            if (t.Length < 11) return null;

            try
            {
                return new SpawnRecord
                {
                    Key = t[0],
                    Kind = t[1] == "C" ? SpawnerKind.Creature : SpawnerKind.Area,
                    Prefabs = t[2].Length > 0 ? t[2].Split('|') : new string[0],
                    Position = new Vector3(
                        float.Parse(t[3], CultureInfo.InvariantCulture),
                        float.Parse(t[4], CultureInfo.InvariantCulture),
                        float.Parse(t[5], CultureInfo.InvariantCulture)),
                    RespawnMinutes = float.Parse(t[6], CultureInfo.InvariantCulture),
                    LastAliveTicks = long.Parse(t[7], CultureInfo.InvariantCulture),
                    AliveLastSeen = t[8] == "1",
                    // These travel in the file, so a scan that comes up empty
                    // the next time the proxies are loaded does not re-arm a
                    // ready notification or re-grade a conquered spot for a
                    // rig that is simply not nearby any more. The grouped flag
                    // is optional so a file written before it existed still reads.
                    SpawnedBefore = t[9] == "1",
                    NotifiedReady = t[10] == "1",
                    Grouped = t.Length > 11 && t[11] == "1"
                };
            }
            catch (FormatException) { return null; }
        }
    }
}
