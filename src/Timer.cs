using System;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker
{
    /// <summary>
    /// setTimeout/setInterval on the main thread: a hidden MonoBehaviour runs the callbacks that are
    /// due by Time.time in its Update. Clearing an unknown, -1 or already fired id does nothing.
    /// </summary>
    public static class Timer
    {
        private class Entry
        {
            public float Due;
            public float Interval;
            public Action Callback;
        }

        private class Ticker : MonoBehaviour
        {
            void Update()
            {
                var due = new List<KeyValuePair<int, Entry>>();
                foreach (var pair in _entries)
                    if (pair.Value.Due <= Time.time)
                        due.Add(pair);
                due.Sort((a, b) => a.Value.Due != b.Value.Due ? a.Value.Due.CompareTo(b.Value.Due) : a.Key.CompareTo(b.Key));
                foreach (var pair in due)
                {
                    // A callback that ran before may have cleared this one.
                    if (!_entries.ContainsKey(pair.Key))
                        continue;
                    if (pair.Value.Interval > 0f)
                        pair.Value.Due += pair.Value.Interval;
                    else
                        _entries.Remove(pair.Key);
                    pair.Value.Callback();
                }
            }
        }

        private static readonly Dictionary<int, Entry> _entries = new Dictionary<int, Entry>();
        private static int _nextId;
        private static Ticker _ticker;

        public static int SetTimeout(float seconds, Action callback)
        {
            return Add(seconds, 0f, callback);
        }

        /// <summary>
        /// Runs every seconds until cleared (at most once a frame).
        /// </summary>
        public static int SetInterval(float seconds, Action callback)
        {
            return Add(seconds, Mathf.Max(seconds, 1e-4f), callback);
        }

        public static void ClearTimeout(int id)
        {
            _entries.Remove(id);
        }

        public static void ClearInterval(int id)
        {
            ClearTimeout(id);
        }

        private static int Add(float seconds, float interval, Action callback)
        {
            if (_ticker == null)
            {
                // First use, or the scene was torn down: timers of the old one went with it.
                _entries.Clear();
                var go = new GameObject("Timer");
                _ticker = go.AddComponent<Ticker>();
            }
            _entries[_nextId] = new Entry { Due = Time.time + seconds, Interval = interval, Callback = callback };
            return _nextId++;
        }
    }
}
