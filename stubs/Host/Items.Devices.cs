// Stands in for the host program's item managers: the members the serial device panels use (a plain
// manager created by a panel, filled with a list).

namespace Ozeki
{
    public partial class OzItemManager<T>
    {
        /// <summary>
        /// Creates an empty manager that is not stored (the device panels create such managers; the
        /// flag is kept for the host's signature and not used).
        /// </summary>
        public OzItemManager(bool unused = false) : this()
        {
        }

        /// <summary>
        /// Adds each item of the list.
        /// </summary>
        public void Add(List<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }
    }
}
