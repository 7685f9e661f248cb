using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using UnityEngine;

namespace SpawnTracker
{
    // World-scoped memory of the spawners we have seen.
    //
    // A spawner only exists while its zone is loaded near a player, so the
    // live spawners themselves cannot be the memory. This is what lets
    // spawners that do not respawn be shown as dead, and far ones stay on the
    // map, instead of being invisible for as long as nobody is close enough
    // to have them loaded.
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

        // Shortly after a world is opened the game is still loading the
        // spawners around the player, and one missing from the scan then is
        // not yet a fact. A remembered record is not forgotten inside this
        // window, so a spawner from the last visit is not dropped just
        // because the game has a second to catch up.
        public float LoadedAt { get; private set; }

        // One record per spawner, for as long as its position does not
        // change. Two records for one spawner would both be shown and put two
        // pins on it. Rounded to half a metre across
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
            // Changes come by the dozen on a fresh world. Writing the whole
            // file for each one would make the scan the expensive part; one
            // write ten seconds after the first change is enough and is still
            // well inside the loss an unexpected quit is allowed to cost.
            if (!_dirty) _saveAt = Time.time + SaveDelay;
            _dirty = true;
        }

        // Called every frame while a world is open. Nothing to do when nothing changed.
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
                    // These travel in the file, so a spawner that is simply
                    // not nearby any more still counts as having spawned and
                    // does not re-arm a ready notification. The grouped flag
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
