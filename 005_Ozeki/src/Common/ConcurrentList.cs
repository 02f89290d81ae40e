using System.Collections.Generic;

namespace Ozeki.Common
{
    /// <summary>
    /// A list that several threads may add to and remove from.
    /// </summary>
    public class ConcurrentList<T>
    {
        private readonly List<T> _items = new List<T>();

        /// <summary>
        /// Adds an item.
        /// </summary>
        public void Add(T item)
        {
            lock (_items)
            {
                _items.Add(item);
            }
        }

        /// <summary>
        /// Removes an item; false when it was not in the list.
        /// </summary>
        public bool TryRemove(T item)
        {
            lock (_items)
            {
                return _items.Remove(item);
            }
        }
    }
}
