// Stands in for the host program's item managers: the members the serial device panels use (a plain
// manager created by a panel, filled with a list).

namespace Ozeki
{
    public partial class OzItemManager<T>
    {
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
