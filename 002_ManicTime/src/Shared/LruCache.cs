using System;
using System.Collections.Generic;

namespace Oblatix.ManicTime.Shared
{
    /// <summary>
    /// A thread-safe cache that drops its least recently used entry past <c>capacity</c> and an entry older than
    /// <c>lifetime</c> (counted from its last write, or from its last read when <c>slidingLifetime</c>).
    /// A null capacity or lifetime means no limit.
    /// </summary>
    public class LruCache<TKey, TValue>
    {
        private readonly int? _capacity;
        private readonly TimeSpan? _lifetime;
        private readonly Func<DateTime> _clock;
        private readonly Action<TKey, TValue> _removed;
        private readonly bool _slidingLifetime;
        private readonly Dictionary<TKey, LinkedListNode<Entry>> _entries;
        private readonly LinkedList<Entry> _recentFirst = new LinkedList<Entry>();

        public LruCache(int? capacity, TimeSpan? lifetime, IEqualityComparer<TKey> comparer, Func<DateTime> clock,
            Action<TKey, TValue> removed, bool slidingLifetime)
        {
            _capacity = capacity;
            _lifetime = lifetime;
            _clock = clock ?? (() => DateTime.UtcNow);
            _removed = removed;
            _slidingLifetime = slidingLifetime;
            _entries = new Dictionary<TKey, LinkedListNode<Entry>>(comparer);
        }

        public TValue this[TKey key]
        {
            set => Add(key, value);
        }

        /// <summary>Adds the entry or replaces the one with the same key.</summary>
        public void Add(TKey key, TValue value)
        {
            lock (_entries)
            {
                if (_entries.TryGetValue(key, out var old))
                    Remove(old);
                var node = _recentFirst.AddFirst(new Entry(key, value, _clock()));
                _entries[key] = node;
                if (_capacity.HasValue && _entries.Count > _capacity.Value)
                    Remove(_recentFirst.Last);
            }
        }

        /// <summary>The value, or default when the key is absent (or null) or its entry has expired.</summary>
        public TValue GetValueOrDefault(TKey key)
        {
            if (key is null)
                return default;
            lock (_entries)
            {
                if (!_entries.TryGetValue(key, out var node))
                    return default;
                var now = _clock();
                if (_lifetime.HasValue && now - node.Value.Touched > _lifetime.Value)
                {
                    Remove(node);
                    return default;
                }
                if (_slidingLifetime)
                    node.Value.Touched = now;
                _recentFirst.Remove(node);
                _recentFirst.AddFirst(node);
                return node.Value.Value;
            }
        }

        private void Remove(LinkedListNode<Entry> node)
        {
            _entries.Remove(node.Value.Key);
            _recentFirst.Remove(node);
            _removed?.Invoke(node.Value.Key, node.Value.Value);
        }

        private class Entry
        {
            public Entry(TKey key, TValue value, DateTime touched)
            {
                Key = key;
                Value = value;
                Touched = touched;
            }

            public TKey Key { get; }

            public TValue Value { get; }

            public DateTime Touched { get; set; }
        }
    }
}
