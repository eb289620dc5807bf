using System.Collections;
using System.Collections.Generic;

namespace Ozeki.Common.Concurrent
{
    /// <summary>
    /// A hash set that threads may share. Enumeration runs over a copy taken at its start, so
    /// the set may be changed while it is being enumerated.
    /// </summary>
    public class ConcurrentHashSet<T> : IEnumerable<T>
    {
        private readonly HashSet<T> items = new HashSet<T>();

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        public bool TryAdd(T item)
        {
            lock (items)
                return items.Add(item);
        }

        public bool TryRemove(T item)
        {
            lock (items)
                return items.Remove(item);
        }

        public bool Contains(T item)
        {
            lock (items)
                return items.Contains(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (items)
                return new List<T>(items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
