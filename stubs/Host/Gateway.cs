// Stands in for the host program's gateway app base (FenreRaGw) and the host services the gateway
// apps use: labeling, settings items, alarms and services, the message queue view, the tray icon,
// the delivery-success system and the page types the gateway registers. Plain, except FenreRaGw's
// start: it builds the app's site map node and its Edit, View, connection, user and Help menus, sets
// the app menu, and only then calls StartApp2.

using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The labels (product texts) of an app.
    /// </summary>
    public partial class FenreRaLabeling
    {
    }

    /// <summary>
    /// A settings item of an app.
    /// </summary>
    [DataContract(Name = "OzConf", Namespace = "Ozeki")]
    public partial class OzConf : OzManagedItem
    {
    }

    /// <summary>
    /// An alarm: something the host reports to the administrator.
    /// </summary>
    [DataContract(Name = "OzAlarm", Namespace = "Ozeki")]
    public partial class OzAlarm : OzManagedItemWithName
    {
    }

    /// <summary>
    /// A service of the host.
    /// </summary>
    [DataContract(Name = "OzSrv", Namespace = "Ozeki")]
    public partial class OzSrv : OzManagedItemWithName
    {
    }

    /// <summary>
    /// A folder (queue) of messages.
    /// </summary>
    public partial class OzMessageQueue : OzItemManager<OzMessage>
    {
        /// <summary>The name of the folder.</summary>
        public string Name { get; private set; }

        /// <summary>Creates an empty folder.</summary>
        public OzMessageQueue(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Builds the grid that lists a message folder.
    /// </summary>
    public delegate OzGPC_GWF<OzMessage> OzMessageQueueGridCreator(OzMessageQueue queue);

    /// <summary>
    /// The view of a message folder: its grid, built by the app's grid creator when one is set.
    /// </summary>
    public partial class OzGPC_MessageQueue : OzGPC
    {
        /// <summary>The grid creator the app set (null: the plain grid).</summary>
        public static OzMessageQueueGridCreator GridCreator { get; set; }

        /// <summary>The folder shown.</summary>
        public OzMessageQueue Queue { get; private set; }

        /// <summary>The grid of the folder.</summary>
        public OzGPC_GWF<OzMessage> Grid { get; private set; }

        /// <summary>Creates the view of the folder.</summary>
        public OzGPC_MessageQueue(OzMessageQueue queue)
        {
            Queue = queue;
            OzMessageQueueGridCreator creator = GridCreator;
            Grid = creator != null ? creator(queue) : new OzGPC_GWF<OzMessage>(queue);
        }
    }

    /// <summary>
    /// A balloon hint of the tray icon.
    /// </summary>
    public partial class OzTrayStatusHint
    {
        /// <summary>The icon.</summary>
        public string Icon { get; private set; }

        /// <summary>The title.</summary>
        public string Title { get; private set; }

        /// <summary>The text.</summary>
        public string Text { get; private set; }

        /// <summary>Creates the hint.</summary>
        public OzTrayStatusHint(string icon, string title, string text)
        {
            Icon = icon;
            Title = title;
            Text = text;
        }
    }

    /// <summary>
    /// The host's tray icon. The stand-in has no tray: a balloon becomes a log line and an event.
    /// </summary>
    public partial class OzFeatureTrayIcon
    {
        /// <summary>The tray icon of the host.</summary>
        public static OzFeatureTrayIcon Instance { get; } = new OzFeatureTrayIcon();

        /// <summary>The last balloon shown, or null.</summary>
        public OzTrayStatusHint LastHint { get; private set; }

        /// <summary>Raised for each balloon shown (the host start prints it).</summary>
        public event EventHandler<OzEventArgs<OzTrayStatusHint>> OnBalloonHint;

        /// <summary>Shows a balloon hint.</summary>
        public void ShowBalloonHint(OzTrayStatusHint hint)
        {
            LastHint = hint;
            OnBalloonHint?.Invoke(this, new OzEventArgs<OzTrayStatusHint>(hint));
            OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Info, "Tray: " + hint.Title, hint.Text);
        }
    }

    /// <summary>
    /// The host's delivery-success system (delivery reports of sent messages). The stand-in only runs
    /// and stops.
    /// </summary>
    public partial class OzDeliverySuccessSystem
    {
        /// <summary>The delivery-success system of the host.</summary>
        public static OzDeliverySuccessSystem Instance { get; } = new OzDeliverySuccessSystem();

        /// <summary>Where the system logs.</summary>
        public OzLogSource LogSource { get; set; }

        /// <summary>True while the system runs.</summary>
        public bool IsRunning { get; private set; }

        /// <summary>Starts the system.</summary>
        public void Start()
        {
            IsRunning = true;
            OzLogger.Log(LogSource, LogLevel.Info, "Delivery success system started");
        }

        /// <summary>Stops the system.</summary>
        public void Stop()
        {
            IsRunning = false;
            OzLogger.Log(LogSource, LogLevel.Info, "Delivery success system stopped");
        }
    }

    /// <summary>
    /// The base of the host's gateway apps: menus for connections and users, gateway pages, and the
    /// app's own start (StartApp2) once the menus exist.
    /// </summary>
    public partial class FenreRaGw : FenreRa
    {
        /// <summary>The View menu.</summary>
        protected OzGSN _viewMenu;

        /// <summary>The menu listing the service provider connections.</summary>
        protected OzGSN _serviceProvidersMenu;

        /// <summary>The menu listing the users and applications.</summary>
        protected OzGSN _usersAndApplicationsMenu;

        /// <summary>The slogan of the app.</summary>
        public virtual string Slogen => "";

        /// <summary>The product code of the app.</summary>
        public virtual string ProductCode => "";

        /// <summary>The app's name as it stands in URLs.</summary>
        public string NameEncoded => OzHttpUtility.UrlEncode(AppName);

        /// <summary>The app's home page.</summary>
        public string HomeURL => "/" + NameEncoded + "/?a=Home";

        /// <summary>The labels of the app.</summary>
        protected virtual FenreRaLabeling DefaultLabel()
        {
            return new FenreRaLabeling();
        }

        /// <summary>The settings of the app, or null.</summary>
        public virtual OzItemManager<OzConf> GetConfigManager()
        {
            return null;
        }

        /// <summary>True when a connection of that type may be installed.</summary>
        public virtual bool CanInstallConnectionType(Type t)
        {
            return true;
        }

        /// <summary>The toolbar icon of the connections.</summary>
        public virtual string Icon_Toolbar_Connections()
        {
            return "";
        }

        /// <summary>Adds the app's own entries to the Edit menu.</summary>
        protected virtual void createEditMenuItems(OzGSN editMenu)
        {
        }

        /// <summary>Adds the app's own entries to the View menu.</summary>
        protected virtual void createViewMenuItems(OzGSN viewMenu)
        {
        }

        /// <summary>Adds the app's own entries to the Help menu.</summary>
        protected virtual void createHelpMenuItems(OzGSN helpMenu)
        {
        }

        /// <summary>The name of the connections menu.</summary>
        protected virtual string menuNameOfConnections()
        {
            return "Connections";
        }

        /// <summary>The name of the connection install entry.</summary>
        protected virtual string menuNameOfConnectionInstall()
        {
            return "Add connection";
        }

        /// <summary>The name of the events entry.</summary>
        protected virtual string menuNameOfEvents()
        {
            return "Events";
        }

        /// <summary>The page that installs a connection.</summary>
        protected virtual Type getConnectionInstallPageType()
        {
            return null;
        }

        /// <summary>Registers the app's gateway pages.</summary>
        public virtual void CreateGatewayPages()
        {
        }

        /// <summary>Registers the details pages of the app's entities.</summary>
        protected virtual void createDetailsPages()
        {
        }

        /// <summary>The app's own start; the menus exist by then.</summary>
        protected virtual void StartApp2()
        {
        }

        /// <summary>The app's own stop.</summary>
        protected virtual void StopApp2()
        {
        }

        /// <summary>
        /// Creates the app's site map node and its pages.
        /// </summary>
        public override void CreatePages()
        {
            ensureSitemap();
            CreateGatewayPages();
            createDetailsPages();
        }

        /// <summary>
        /// Builds the menus (once), then runs the app's own start.
        /// </summary>
        protected override void StartApp()
        {
            if (_viewMenu == null)
            {
                createMenus();
            }
            StartApp2();
        }

        /// <summary>
        /// Runs the app's own stop.
        /// </summary>
        protected override void StopApp()
        {
            StopApp2();
        }

        void ensureSitemap()
        {
            if (AppSitemap == null)
            {
                AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.EXPORT);
                AppSitemap.Prefix = NameEncoded;
            }
        }

        void createMenus()
        {
            ensureSitemap();
            OzGSN editMenu = AppSitemap.AddChild("Edit", OzVisibility.NAVIGATION);
            createEditMenuItems(editMenu);

            _viewMenu = AppSitemap.AddChild("View", OzVisibility.NAVIGATION);
            createViewMenuItems(_viewMenu);
            _viewMenu.AddLink(menuNameOfEvents(), "?a=" + OzHttpUtility.UrlEncode(menuNameOfEvents()), "sysevents_top_menu.svg", OzTargetPage.ContentLayout);

            _serviceProvidersMenu = AppSitemap.AddChild(menuNameOfConnections(), OzVisibility.NAVIGATION);
            _serviceProvidersMenu.AddChildType(menuNameOfConnectionInstall(), getConnectionInstallPageType(), OzVisibility.NAVIGATION, Icon_Toolbar_Connections());
            _usersAndApplicationsMenu = AppSitemap.AddChild("Users and applications", OzVisibility.NAVIGATION);

            OzGSN helpMenu = AppSitemap.AddChild("Help", OzVisibility.NAVIGATION);
            createHelpMenuItems(helpMenu);

            AppSitemap.SetMenu(new OzGPC_AppMenu(CreateMenu()));
        }
    }

    /// <summary>The alarms page.</summary>
    public partial class Page_Alarms : OzGPC
    {
    }

    /// <summary>The submit references page.</summary>
    public partial class Page_SubmitReferences : OzGPC
    {
    }

    /// <summary>The product activation page.</summary>
    public partial class Page_ProductActivation : OzGPC
    {
    }

    /// <summary>The page managing the items of a manager (its init parameter).</summary>
    public partial class Page_Manager<T> : OzGPC where T : class
    {
        /// <summary>The manager whose items the page lists.</summary>
        public OzItemManager<T> Manager { get; private set; }

        /// <summary>Creates the page of the manager.</summary>
        public Page_Manager(OzItemManager<T> manager)
        {
            Manager = manager;
        }
    }

    /// <summary>The connection list page.</summary>
    public partial class Page_NG_Connections : OzGPC
    {
    }

    /// <summary>The gateway's advanced settings (services) page.</summary>
    public partial class Page_SMSGw_Advanced : OzGPC
    {
    }

    /// <summary>The server events page.</summary>
    public partial class Page_SystemEvents : OzGPC
    {
    }

    /// <summary>The details page of a service.</summary>
    public partial class Page_SrvDetails : OzGPC
    {
    }

    /// <summary>The page installing one SMS connection.</summary>
    public partial class Page_Install_Solo_SMS_Connection : OzGPC
    {
    }
}
