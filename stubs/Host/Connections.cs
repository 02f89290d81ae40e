// Stands in for the host program's connection list: the connection manager (an item manager of OzC
// whose connections the message router can reach), user connections with the built-in admin user,
// the SMS connection kinds and the connection members the gateway reads. Plain.

using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Whether a connection waits for its peer or connects to it.
    /// </summary>
    public enum OzConnectionMode
    {
        /// <summary>The connection waits for its peer.</summary>
        Server = 0,
        /// <summary>The connection connects to its peer (it can be connected and disconnected).</summary>
        Client = 1,
    }

    /// <summary>
    /// Which default routes a new connection gets.
    /// </summary>
    public enum OzDefaultRouteOption
    {
        /// <summary>The connection gets its default routes.</summary>
        RouteMessages = 0,
        /// <summary>No default route is made for the connection.</summary>
        RouteNoMessage = 1,
        /// <summary>No default inbound route is made for the connection.</summary>
        RouteNoMessage_Inbound = 2,
    }

    /// <summary>
    /// A connection to an SMS service provider.
    /// </summary>
    public partial interface IOzSMSNetConnection
    {
        /// <summary>The ID of the connection.</summary>
        string ID { get; }
    }

    /// <summary>
    /// A connection of an SMS user or application.
    /// </summary>
    public partial interface IOzSMSApplication
    {
        /// <summary>The ID of the connection.</summary>
        string ID { get; }
    }

    /// <summary>
    /// The connection members the host's pages and apps read.
    /// </summary>
    public partial class OzC
    {
        /// <summary>The domain of the connection.</summary>
        [DataMember]
        public string Domain { get; set; }

        /// <summary>Whether the connection connects to its peer or waits for it.</summary>
        [DataMember]
        public OzConnectionMode ConnectionMode { get; set; }

        /// <summary>What the host knows about the connection's type.</summary>
        public OzEntityDescription EntityDescription => OzEntityDescription.Create(GetType());

        /// <summary>
        /// Where the connection is shown (None: nowhere, and no message is sent to it by default).
        /// </summary>
        public virtual OzVisibility GetVisiblity()
        {
            return OzVisibility.Auto;
        }

        /// <summary>
        /// Which default routes the connection gets.
        /// </summary>
        public virtual OzDefaultRouteOption GetDefaultRouteOption()
        {
            return OzDefaultRouteOption.RouteMessages;
        }
    }

    /// <summary>
    /// A user of the host: a connection named "name@domain".
    /// </summary>
    [DataContract(Name = "OzUser", Namespace = "Ozeki")]
    [OzA_Icon("User_top_menu.svg")]
    [OzA_NiceTypeName("User")]
    public partial class OzUser : OzC, IOzSMSApplication
    {
        /// <summary>
        /// Creates the user; its ID and name are "name@domain".
        /// </summary>
        public OzUser(string name, string domain)
        {
            Domain = domain;
            ID = name + "@" + domain;
            Name = ID;
        }
    }

    /// <summary>
    /// The host's connections. A connection added here is reachable by the message router.
    /// </summary>
    public partial class OzConnectionManager : OzItemManager<OzC>
    {
        /// <summary>The connection list of the host.</summary>
        public static OzConnectionManager Instance { get; } = new OzConnectionManager();

        private OzConnectionManager()
        {
        }

        /// <summary>
        /// On the first start the host has its administrator, admin@localhost.
        /// </summary>
        public override List<OzC> CreateDefaultEntries()
        {
            return new List<OzC> { new OzUser("admin", "localhost") };
        }

        /// <summary>
        /// Makes the loaded connections reachable, then tells the listeners.
        /// </summary>
        public override void CallOnItemsLoaded(IEnumerable<OzC> items)
        {
            foreach (OzC c in items)
            {
                OzMessageRouter.Instance.Register(c);
            }
            base.CallOnItemsLoaded(items);
        }

        /// <summary>
        /// Makes the added connection reachable, then tells the listeners.
        /// </summary>
        protected override void CallOnItemAdded(OzC item)
        {
            OzMessageRouter.Instance.Register(item);
            base.CallOnItemAdded(item);
        }

        /// <summary>
        /// Makes the removed connection unreachable, then tells the listeners.
        /// </summary>
        protected override void CallOnItemDeleted(OzC item)
        {
            OzMessageRouter.Instance.Unregister(item);
            base.CallOnItemDeleted(item);
        }
    }
}
