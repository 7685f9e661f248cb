/*
 * Holds one fixed colour per spawn state and maps a SpawnState to it. MapMarkers uses these
 * colours to fill its map dots.
 */
using UnityEngine;

namespace SpawnTracker
{
    internal static class Colors
    {
        public static readonly Color Alive = new Color(0.45f, 0.9f, 0.45f);
        public static readonly Color Waiting = new Color(1f, 0.82f, 0.3f);
        public static readonly Color Ready = new Color(1f, 0.45f, 0.35f);
        public static readonly Color Inactive = new Color(0.7f, 0.7f, 0.7f);

        public static Color For(SpawnState state)
        {
            switch (state)
            {
                case SpawnState.Alive: return Alive;
                case SpawnState.Waiting: return Waiting;
                case SpawnState.Ready: return Ready;
                // Inactive, and any state without its own case, falls back to the Inactive colour.
                default: return Inactive;
            }
        }
    }
}
