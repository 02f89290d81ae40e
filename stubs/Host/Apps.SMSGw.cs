// Stands in for the host program's power parts that the SMS gateway uses: the folder list powers and
// the control table a power shows. Plain: a power's table is empty unless a power fills it.

namespace Ozeki
{
    /// <summary>
    /// An entry of a power's control table.
    /// </summary>
    public partial class OzControlTableItem
    {
        /// <summary>The section the entry is listed in (e.g. "Folders").</summary>
        public string Section { get; set; }
    }

    /// <summary>
    /// A control table entry that opens something of the connection (e.g. a folder).
    /// </summary>
    public partial class OzControlTableItem_C : OzControlTableItem
    {
        /// <summary>The name of the entry.</summary>
        public string Name { get; set; }

        /// <summary>The icon of the entry.</summary>
        public string Icon { get; set; }
    }

    public partial class OzPower
    {
        /// <summary>
        /// The entries the power shows in the connection's control table.
        /// </summary>
        public virtual IEnumerable<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r)
        {
            return new List<OzControlTableItem>();
        }
    }

    /// <summary>
    /// The folder list power with the nicer folder view.
    /// </summary>
    public partial class OzPowerFolderListNice : OzPower
    {
    }

    /// <summary>
    /// The folder list power of SMS connections.
    /// </summary>
    public partial class OzPowerFolderListSMS : OzPower
    {
    }
}
