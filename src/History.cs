// The last N values of something, read back by age.
using System;

namespace LyricSpeaker {
    public class History<T> {
        private readonly T[] _items;
        private int _newest = -1;

        public History(int capacity) {
            _items = new T[capacity];
        }

        public int Count { get; private set; }

        public void Add(T item) {
            // Capacity must be positive or this modulo throws; once full, the oldest slot is
            // overwritten.
            _newest = (_newest + 1) % _items.Length;
            _items[_newest] = item;
            if (Count < _items.Length) {
                Count++;
            }
        }

        // 0 is the newest entry, -n the one added n times before it; older than the oldest gives the oldest.
        public T this[int back] {
            get {
                if (Count == 0) {
                    throw new InvalidOperationException("History is empty");
                }
                var age = Math.Min(Math.Max(-back, 0), Count - 1);
                // Adding the length keeps the index non-negative: newest 0, age 2, length 3 gives
                // slot 1.
                return _items[(_newest - age + _items.Length) % _items.Length];
            }
        }
    }
}
