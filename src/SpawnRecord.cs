using UnityEngine;

namespace SpawnTracker
{
    /// <summary>
    /// One tracked spawner. Kind, prefabs, position and timing are shared with other players, while
    /// the scan fields are rebuilt locally.
    /// </summary>
    internal class SpawnRecord
    {
        public string Key;
        public SpawnerKind Kind;
        public string[] Prefabs = new string[0];
        public Vector3 Position;
        public float RespawnMinutes;

        // Computed every scan.
        public string Title = "";
        public string Status = "";
        public SpawnState State = SpawnState.Inactive;
        public float Distance;

        // From memory.
        public long LastAliveTicks;        // 0 = never seen spawned
        public bool AliveLastSeen;         // at our last visit a creature was there
        public bool SpawnedBefore;         // this spawner has spawned something before
        /// <summary>
        /// A creature spawner with no respawn time that has spawned before and was empty at the
        /// last visit.
        /// </summary>
        public bool IsDeadForever => Kind == SpawnerKind.Creature && RespawnMinutes <= 0f 
            && SpawnedBefore && !AliveLastSeen;

        // For notifications and group spawners.
        public bool NotifiedReady;
        public bool Grouped;               // several spawners share this creature type
        public bool Loaded;                // zone nearby: memory must not overwrite it
        /// <summary>
        /// Null lets the first scan set a baseline without reporting a respawn.
        /// </summary>
        public bool? PreviousAlive;        // null until first scan

        // Group spawners only: what the spawner itself reports.
        public bool GroupBlocked;
        public int GroupAlive;
        public int GroupMax;

        // A change we learned from another player: show it without fanfare.
        public bool SilentOnce;
    }
}
