/*
 * Keeps one minimap pin per spawn record in step with the records passed to Sync, adding, updating
 * and removing pins on the game's Minimap. Pins are tracked by record key and tied to the Minimap
 * instance they were made on; a new instance drops every tracked reference. Each Sync checks
 * tracked pins against the game's private pin list, read through a Harmony field accessor, so pins
 * the game removed are recreated. Icons are round dots drawn once per state and cached.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SpawnTracker
{
    internal class MapMarkers
    {
        /// <summary>
        /// Maps each record key to the pin made for it. The entries are only valid for the Minimap
        /// held in _minimap.
        /// </summary>
        private readonly Dictionary<string, Minimap.PinData> _pins = new Dictionary<string, Minimap.PinData>();
        private readonly HashSet<string> _wanted = new HashSet<string>();
        private readonly List<string> _remove = new List<string>();
        private readonly Dictionary<SpawnState, Sprite> _sprites = new Dictionary<SpawnState, Sprite>();
        private Minimap _minimap;

        public void Sync(IEnumerable<SpawnRecord> records, bool showText)
        {
            Minimap map = Minimap.instance;
            // A null map also counts as a change, so the next real map starts with an empty table.
            if (map != _minimap)
            {
                // New map instance (world change or first load): drop stale references.
                _pins.Clear();
                _minimap = map;
            }

            if (map == null)
            {
                return;
            }

            // Pins that are no longer in the game's pin list must be re-added.
            HashSet<Minimap.PinData> current = new HashSet<Minimap.PinData>(MinimapPins(map));

            _wanted.Clear();
            foreach (SpawnRecord record in records)
            {
                _wanted.Add(record.Key);
                string text = showText ? PinText(record) : "";
                Sprite sprite = SpriteFor(record.State);

                // With showText switched on, text becomes non-empty while m_NamePinData is still
                // null, so the two sides differ and the pin is rebuilt.
                if (!_pins.TryGetValue(record.Key, out Minimap.PinData pin) || !current.Contains(pin)
                    || (pin.m_NamePinData == null) != (text.Length == 0))
                {
                    // Missing pin or text state changed: recreate the pin so label UI objects match.
                    if (pin != null && current.Contains(pin))
                    {
                        // The old pin is only removed while the game still lists it; a pin already
                        // gone from the list is just replaced.
                        map.RemovePin(pin);
                    }
                    pin = map.AddPin(record.Position, Minimap.PinType.Icon3, text, false, false);
                    pin.m_icon = sprite;
                    _pins[record.Key] = pin;
                    continue;
                }

                if (pin.m_icon != sprite)
                {
                    pin.m_icon = sprite;
                    // m_icon is set either way; the on-screen image is only updated when its
                    // element exists.
                    if (pin.m_iconElement != null)
                    {
                        pin.m_iconElement.sprite = sprite;
                    }
                }

                if (pin.m_name != text)
                {
                    pin.m_name = text;
                    if (pin.m_NamePinData != null && pin.m_NamePinData.PinNameText != null)
                    {
                        pin.m_NamePinData.PinNameText.text = text;
                    }
                }
            }

            // Keys are gathered first and removed afterwards, because _pins cannot change while it
            // is being enumerated. Any key not passed in this call loses its pin.
            _remove.Clear();
            foreach (KeyValuePair<string, Minimap.PinData> pair in _pins)
            {
                if (!_wanted.Contains(pair.Key))
                {
                    _remove.Add(pair.Key);
                }
            }

            foreach (string key in _remove)
            {
                map.RemovePin(_pins[key]);
                _pins.Remove(key);
            }
        }

        public void Clear()
        {
            // Pins are only removed from the map that created them; otherwise the references are
            // just forgotten.
            if (Minimap.instance != null && Minimap.instance == _minimap)
            {
                foreach (Minimap.PinData pin in _pins.Values)
                {
                    Minimap.instance.RemovePin(pin);
                }
            }
            _pins.Clear();
        }

        /// <summary>
        /// Status goes on a second line under Title; an empty Status gives the title alone.
        /// </summary>
        private static string PinText(SpawnRecord record) =>
            record.Status.Length > 0 ? record.Title + "\n" + record.Status : record.Title;

        private Sprite SpriteFor(SpawnState state)
        {
            // A cached sprite whose Unity object was destroyed compares equal to null and is drawn
            // again.
            if (_sprites.TryGetValue(state, out Sprite sprite) && sprite != null)
            {
                return sprite;
            }
            sprite = CreateDot(Colors.For(state));
            _sprites[state] = sprite;
            return sprite;
        }

        // Access to the game's private pin list.
        private static readonly AccessTools.FieldRef<Minimap, List<Minimap.PinData>> MinimapPins =
            AccessTools.FieldRefAccess<Minimap, List<Minimap.PinData>>("m_pins");

        // Round dot: colored centre, thin dark outline, transparent corners.
        private static Sprite CreateDot(Color fill)
        {
            const int size = 32;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear
            };

            Color[] pixels = new Color[size * size];
            float center = (size - 1) * 0.5f;
            // With size 32, center is 15.5 and radius 13. Pixels within 10 take the fill, 10 to 13
            // take the dark outline, 13 to 14 fade out, and beyond that stay clear.
            float radius = center - 2.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    Color color;
                    if (distance <= radius - 3f)
                    {
                        color = fill;
                    }
                    else if (distance <= radius)
                    {
                        color = new Color(0.05f, 0.05f, 0.05f, 0.9f);
                    }
                    else
                    {
                        color = Color.clear;
                    }
                    // Soften the outer edge.
                    if (distance > radius && distance <= radius + 1f)
                    {
                        // Alpha falls linearly from 1 to 0 across the last pixel; for example,
                        // distance 13.5 gives alpha 0.5.
                        color = new Color(0.05f, 0.05f, 0.05f, (radius + 1f) - distance);
                    }
                    pixels[y * size + x] = color;
                }
            }

            // Pixels are row-major at y*size+x. Apply uploads them to the GPU before the sprite is
            // created with its pivot in the centre.
            texture.SetPixels(pixels);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }
    }
}
