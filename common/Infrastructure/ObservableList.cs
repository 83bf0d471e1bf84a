using System;
using System.Collections.Generic;

namespace ELLEDEX.Infrastructure
{
    /// <summary>A list shared between threads that tells removeAction of each item taken out.</summary>
    public class ObservableList<T>
    {
        private readonly List<T> items = new List<T>();
        public Action<T> removeAction;

        public int Count { get { lock (items) return items.Count; } }

        public T this[int index] { get { lock (items) return items[index]; } }

        public void Add(T item) { lock (items) items.Add(item); }

        public bool Remove(T item)
        {
            bool removed;
            lock (items) removed = items.Remove(item);
            if (removed) removeAction?.Invoke(item);
            return removed;
        }
    }
}
