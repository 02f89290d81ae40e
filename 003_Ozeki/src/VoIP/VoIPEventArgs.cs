using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Event data of the SDK carrying one item.
    /// </summary>
    public class VoIPEventArgs<T> : EventArgs
    {
        /// <summary>The item the event is about.</summary>
        public T Item { get; private set; }

        /// <summary>
        /// Creates the event data.
        /// </summary>
        public VoIPEventArgs(T item)
        {
            Item = item;
        }
    }
}
