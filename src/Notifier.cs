/*
 * Collects notification requests between flushes and merges those with the same text key and name.
 * Flush then shows one message per group on the MessageHud and empties the queue.
 */
using System.Collections.Generic;

namespace SpawnTracker
{
    internal class Notifier
    {
        private readonly Dictionary<string, Pending> _pending = new Dictionary<string, Pending>();

        private class Pending
        {
            public string TextKey;
            public string Name;
            public int Count;
            public float Distance;
        }

        public void Add(string textKey, string name, float distance)
        {
            // Entries are grouped by text key plus name. A repeat raises Count and keeps the
            // smallest distance; for example, 40 m then 25 m gives 25 m.
            string key = textKey + "\n" + name;
            if (_pending.TryGetValue(key, out Pending pending))
            {
                pending.Count++;
                if (distance < pending.Distance)
                {
                    pending.Distance = distance;
                }
                return;
            }
            _pending[key] = new Pending { TextKey = textKey, Name = name, Count = 1, Distance = distance };
        }

        public void Flush(NotificationPosition position)
        {
            if (_pending.Count == 0)
            {
                return;
            }

            if (MessageHud.instance != null)
            {
                MessageHud.MessageType type = position == NotificationPosition.Center
                    ? MessageHud.MessageType.Center
                    : MessageHud.MessageType.TopLeft;
                foreach (Pending pending in _pending.Values)
                {
                    // Several hits show as a count before the name, such as 3× followed by the
                    // name. The distance is rounded to whole metres.
                    string name = pending.Count > 1 ? pending.Count + "× " + pending.Name : pending.Name;
                    MessageHud.instance.ShowMessage(type, Texts.Get(pending.TextKey, name, pending.Distance.ToString("0")));
                }
            }

            // Pending entries are discarded even when no MessageHud exists, so nothing piles up.
            _pending.Clear();
        }

        public void Clear()
        {
            _pending.Clear();
        }
    }
}
