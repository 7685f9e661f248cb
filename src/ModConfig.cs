/*
 * Declares every mod setting as a BepInEx config entry, grouped into numbered sections, each with
 * a default, a description and, for most numbers, an allowed range. Each entry goes through Bind,
 * which also attaches ConfigurationManager attributes. These are a falling Order, so the settings
 * list keeps the order of the Bind calls, and an advanced flag for layout and timing values. Other
 * code reads the current settings through each entry's Value.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace SpawnTracker
{
    // Read by BepInEx.ConfigurationManager for the order of settings and the advanced flag.
    internal sealed class ConfigurationManagerAttributes
    {
        /// <summary>
        /// Nullable so that an unset field means no preference rather than 0 or false.
        /// </summary>
        public int? Order;
        public bool? IsAdvanced;
    }

    internal class ModConfig
    {
        private readonly ConfigFile _file;
        /// <summary>
        /// Starts at 1000 and drops by one per Bind, so the first setting bound gets the highest
        /// Order.
        /// </summary>
        private int _order = 1000;

        public readonly ConfigEntry<bool> Enabled;
        public readonly ConfigEntry<KeyboardShortcut> ToggleKey;

        public readonly ConfigEntry<float> Range;
        public readonly ConfigEntry<float> ScanInterval;
        public readonly ConfigEntry<bool> ShowCreatureSpawners;
        public readonly ConfigEntry<bool> ShowSpawnAreas;
        public readonly ConfigEntry<bool> ShowNonRespawning;

        public readonly ConfigEntry<bool> ShowLabels;
        public readonly ConfigEntry<int> LabelFontSize;
        public readonly ConfigEntry<int> MaxLabels;
        public readonly ConfigEntry<bool> FadeWithDistance;
        public readonly ConfigEntry<bool> AvoidOverlap;
        public readonly ConfigEntry<float> LabelHeight;

        public readonly ConfigEntry<bool> ShowList;
        public readonly ConfigEntry<int> ListSize;
        public readonly ConfigEntry<int> ListFontSize;
        public readonly ConfigEntry<float> ListOffsetRight;
        public readonly ConfigEntry<float> ListOffsetTop;

        public readonly ConfigEntry<bool> MapMarkers;
        public readonly ConfigEntry<KeyboardShortcut> MapMarkersKey;
        public readonly ConfigEntry<bool> MapRemembered;
        public readonly ConfigEntry<bool> MapNonRespawning;
        public readonly ConfigEntry<bool> MapText;
        public readonly ConfigEntry<bool> MapToggles;
        public readonly ConfigEntry<float> MapTogglesX;
        public readonly ConfigEntry<float> MapTogglesY;

        public readonly ConfigEntry<bool> Notifications;
        public readonly ConfigEntry<bool> NotifyRespawn;
        public readonly ConfigEntry<bool> NotifyReadyFar;
        public readonly ConfigEntry<NotificationPosition> NotifyPosition;

        public readonly ConfigEntry<bool> Remember;
        public readonly ConfigEntry<bool> RememberSpawnAreas;
        public readonly ConfigEntry<bool> ForgetAll;

        public readonly ConfigEntry<bool> ShareNestTimers;
        public readonly ConfigEntry<bool> ShareDiscoveries;
        public readonly ConfigEntry<bool> ReceiveShared;

        /// <summary>
        /// The order of the Bind calls fixes each setting's Order, so moving a line moves the
        /// setting in the settings list. Adding a setting shifts the numbers of every setting bound
        /// after it.
        /// </summary>
        public ModConfig(ConfigFile file)
        {
            _file = file;

            // A setting is identified by section and key together, so FontSize, Enabled and
            // ShowNonRespawning each appear in two sections as separate entries.
            Enabled = Bind("1 - General", "Enabled", true,
                "Turn the whole mod on or off. The toggle key changes this too.");
            ToggleKey = Bind("1 - General", "ToggleKey", new KeyboardShortcut(KeyCode.F8),
                "Key that turns the mod on or off.");

            // Ranges are given as AcceptableValueRange, and BepInEx clamps a stored value into the
            // range; for example, a Range of 500 in the file is read as 300.
            Range = Bind("1 - General", "Range", 80f, "Distance (metres) at which spawners get labels and appear in the list.", new AcceptableValueRange<float>(10f, 300f));
            // ScanInterval, HeightOffset, both list offsets and both map checkbox positions are
            // the six entries bound with advanced set to true.
            ScanInterval = Bind("1 - General", "ScanInterval", 0.5f, "Seconds between updates. Higher is lighter on performance.", new AcceptableValueRange<float>(0.2f, 5f), true);
            ShowCreatureSpawners = Bind("1 - General", "ShowCreatureSpawners", true, "Show fixed spawners (crypts, tar pits, locations).");
            ShowSpawnAreas = Bind("1 - General", "ShowSpawnAreas", true, "Show spawn areas (Greydwarf nests, bone piles, Draugr spawners).");
            ShowNonRespawning = Bind("1 - General", "ShowNonRespawning", true, "Show spawners whose creature is dead and never comes back.");

            ShowLabels = Bind("2 - Labels", "ShowLabels", true, "Show floating labels above spawners.");
            LabelFontSize = Bind("2 - Labels", "FontSize", 14, "Label text size.", new AcceptableValueRange<int>(8, 32));
            MaxLabels = Bind("2 - Labels", "MaxLabels", 25, "Maximum labels on screen; the closest are shown first.", new AcceptableValueRange<int>(1, 100));
            FadeWithDistance = Bind("2 - Labels", "FadeWithDistance", true, "Make far labels smaller and more transparent.");
            AvoidOverlap = Bind("2 - Labels", "AvoidOverlap", true, "Move labels apart when they overlap; hide those that still do.");
            LabelHeight = Bind("2 - Labels", "HeightOffset", 2f, "Height of the label above the spawner, in metres.", new AcceptableValueRange<float>(0f, 6f), true);

            ShowList = Bind("3 - List", "ShowList", true, "Show the list of nearby spawners.");
            ListSize = Bind("3 - List", "ListSize", 8, "How many spawners the list shows.", new AcceptableValueRange<int>(1, 30));
            ListFontSize = Bind("3 - List", "FontSize", 14, "List text size.", new AcceptableValueRange<int>(8, 32));
            ListOffsetRight = Bind("3 - List", "OffsetFromRight", 20f, "Distance in pixels from the right edge of the screen.", new AcceptableValueRange<float>(0f, 2000f), true);
            ListOffsetTop = Bind("3 - List", "OffsetFromTop", 220f, "Distance in pixels from the top of the screen.", new AcceptableValueRange<float>(0f, 2000f), true);

            MapMarkers = Bind("4 - Map", "ShowMarkers", true, "Automatically add a map marker for every spawner you see. Turning it off removes them from the map.");
            MapMarkersKey = Bind("4 - Map", "ToggleMarkersKey", new KeyboardShortcut(KeyCode.F9), "Key that turns the automatic spawner markers on or off.");
            MapRemembered = Bind("4 - Map", "ShowRemembered", true, "Also show remembered spawners that are far away.");
            MapNonRespawning = Bind("4 - Map", "ShowNonRespawning", false, "Show markers for dead spawners that never respawn.");
            MapText = Bind("4 - Map", "ShowMarkerText", true, "Show the creature and timer under each marker on the large map.");
            MapToggles = Bind("4 - Map", "ShowMapToggles", true, "Show the on/off checkboxes for markers on the large map.");
            MapTogglesX = Bind("4 - Map", "TogglesX", 20f, "Horizontal position of the map checkboxes, in pixels.", new AcceptableValueRange<float>(0f, 4000f), true);
            MapTogglesY = Bind("4 - Map", "TogglesY", 80f, "Vertical position of the map checkboxes, in pixels.", new AcceptableValueRange<float>(0f, 4000f), true);

            Notifications = Bind("5 - Notifications", "Enabled", true, "Show messages about respawns.");
            NotifyRespawn = Bind("5 - Notifications", "OnRespawn", true, "Message when a nearby creature respawns.");
            NotifyReadyFar = Bind("5 - Notifications", "OnReadyFar", true, "Message when a remembered spawner far away can respawn again.");
            // BepInEx stores the enum by its name. Notifier.Flush only treats Center specially;
            // every other value uses the top-left message log.
            NotifyPosition = Bind("5 - Notifications", "Position", NotificationPosition.TopLeft,
                "Where messages appear. TopLeft is the small message log; Center is the big text.");

            Remember = Bind("6 - Memory", "Remember", true, "Save seen spawners per world so they stay on the map after you leave.");
            // Multiplayer.Merge also checks this setting and drops shared area records while it is
            // off.
            RememberSpawnAreas = Bind("6 - Memory", "RememberSpawnAreas", true, "Also remember nests and other spawn areas.");
            ForgetAll = Bind("6 - Memory", "ForgetAll", false, "Set to true to forget every remembered spawner in the current world.");

            // Multiplayer reads these three switches. ShareNestTimers and ShareDiscoveries decide
            // what is sent, and ReceiveShared decides what is accepted and whether the first
            // request for other players' records goes out.
            ShareNestTimers = Bind("7 - Multiplayer", "ShareNestTimers", true, "Send the nest timers you control to other players who use SpawnTracker. No server install needed.");
            ShareDiscoveries = Bind("7 - Multiplayer", "ShareDiscoveries", true, "Send the spawners you discover, and their timers, to other players who use SpawnTracker.");
            ReceiveShared = Bind("7 - Multiplayer", "ReceiveShared", true, "Use nest timers and spawners shared by other players.");
        }

        /// <summary>
        /// range stays null for entries with no allowed-value limit. IsAdvanced is either set to
        /// true or left null, never false.
        /// </summary>
        private ConfigEntry<T> Bind<T>(string section, string key, T value, string description,
            AcceptableValueBase range = null, bool advanced = false)
        {
            // _order-- hands out the current value before decrementing, giving 1000, then 999, and
            // so on.
            ConfigurationManagerAttributes attributes = new ConfigurationManagerAttributes
            {
                Order = _order--,
                IsAdvanced = advanced ? (bool?)true : null
            };
            // ConfigFile.Bind returns the existing entry when the section and key are already
            // bound. Otherwise it creates the entry with the default, keeping any value already
            // saved in the file.
            return _file.Bind(section, key, value, new ConfigDescription(description, range, attributes));
        }
    }
}
