using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Event data of the SDK carrying one item (<see cref="GenericEventArgs{T}.Item"/>).
    /// </summary>
    public class VoIPEventArgs<T> : GenericEventArgs<T>
    {
        /// <summary>
        /// Creates the event data.
        /// </summary>
        public VoIPEventArgs(T item)
            : base(item)
        {
        }
    }
}
