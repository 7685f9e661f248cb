/*
 * Enumerations naming notification positions, spawner kinds and spawn states for the tracker.
 */
namespace SpawnTracker
{
    internal enum NotificationPosition
    {
        TopLeft,
        Center
    }

    internal enum SpawnerKind
    {
        Creature,
        Area
    }

    internal enum SpawnState
    {
        Alive,

        Waiting,

        Ready,

        Inactive
    }
}
