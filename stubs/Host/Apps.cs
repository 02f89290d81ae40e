// Stands in for the host program's app framework: apps (FenreRa) and the installed-app list, loaders,
// features, the background heartbeat scheduler, time helpers, powers, user groups and colours.
// Plain, except the heartbeat: Schedule really repeats the action every interval until Unschedule.

using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An app of the host. It is also a connection: messages routed to its ID reach its In method.
    /// </summary>
    [DataContract(Name = "FenreRa", Namespace = "Ozeki")]
    public partial class FenreRa : OzC
    {
        /// <summary>The default desktop icon of an app.</summary>
        public const string Desktop_icon = "FenreRa_desktop.svg";

        /// <summary>
        /// Creates the app; its ID and name are its app name, and it gets a log source of that name.
        /// </summary>
        protected FenreRa()
        {
            ID = AppName;
            Name = AppName;
            M.LogSource = OzLogSource.Create(AppName);
        }

        /// <summary>The name of the app.</summary>
        public virtual string AppName => GetType().Name;

        /// <summary>The icon of the app.</summary>
        public virtual string Icon => Desktop_icon;

        /// <summary>True when the app may be put on the desktop.</summary>
        public bool CanInstallOnDesktop { get; set; } = true;

        /// <summary>The start menu folder listing the app (empty: the top level).</summary>
        public string StartmenuSubfolder { get; set; } = "";

        /// <summary>The consumer the app's own log is written to.</summary>
        public OzLogConsumer LogConsumer { get; set; }

        /// <summary>The app's node in the site map.</summary>
        public OzGSN AppSitemap { get; set; }

        /// <summary>True after the host started the app.</summary>
        public bool IsStarted { get; private set; }

        /// <summary>
        /// Runs the app's init after it was created or loaded.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            PerformInitLoadedOrCreated2(createAction);
        }

        /// <summary>
        /// The app's own init after it was created or loaded.
        /// </summary>
        protected virtual void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
        }

        /// <summary>
        /// Creates the app's pages in the site map.
        /// </summary>
        public virtual void CreatePages()
        {
        }

        /// <summary>
        /// The menu of the app: its site map node, whose children become the menu items.
        /// </summary>
        public OzGSN CreateMenu()
        {
            return AppSitemap;
        }

        /// <summary>
        /// Creates the app's powers.
        /// </summary>
        protected virtual void CreatePowers()
        {
        }

        /// <summary>
        /// Creates a power of that type for the app.
        /// </summary>
        public OzPower CreatePower(Type type)
        {
            return PowerHost.CreatePower(type);
        }

        /// <summary>
        /// Starts the app.
        /// </summary>
        protected virtual void StartApp()
        {
        }

        /// <summary>
        /// Stops the app.
        /// </summary>
        protected virtual void StopApp()
        {
        }

        /// <summary>
        /// The app's details (preferences) form.
        /// </summary>
        public virtual OzGPC GPC_Details_Main(OzHttpRequestParams r)
        {
            return new OzGPC_Container();
        }

        /// <summary>
        /// Creates the app's powers, as the host does before it starts the app.
        /// </summary>
        public void HostCreatePowers()
        {
            CreatePowers();
        }

        /// <summary>
        /// Starts the app, as the host does; a started app is not started again.
        /// </summary>
        public void HostStartApp()
        {
            if (IsStarted)
            {
                return;
            }
            IsStarted = true;
            StartApp();
        }

        /// <summary>
        /// Stops the app, as the host does; only a started app is stopped.
        /// </summary>
        public void HostStopApp()
        {
            if (!IsStarted)
            {
                return;
            }
            IsStarted = false;
            StopApp();
        }
    }

    /// <summary>
    /// The list of installed apps.
    /// </summary>
    public partial class FenreRaMan_Installed : OzItemManager<FenreRa>
    {
        /// <summary>The installed-app list of the host.</summary>
        public static FenreRaMan_Installed Instance { get; } = new FenreRaMan_Installed();

        private FenreRaMan_Installed()
        {
        }

        /// <summary>
        /// Installs the app unless it is installed; an installed app is reachable by the router.
        /// </summary>
        public void InstallIfNotInstalled(FenreRa app)
        {
            if (app == null || Select().Query().Contains(app))
            {
                return;
            }
            if (Add(app))
            {
                OzMessageRouter.Instance.Register(app);
            }
        }
    }

    /// <summary>
    /// A plug-in loader: the host calls its three methods in order.
    /// </summary>
    public partial class OzLoader
    {
        /// <summary>Registers the plug-in's types.</summary>
        public virtual void CreateTypes(object context)
        {
        }

        /// <summary>Registers the plug-in's features.</summary>
        public virtual void CreateFeatures(object context)
        {
        }

        /// <summary>Creates (installs) the plug-in's apps.</summary>
        public virtual void CreateApps(object context)
        {
        }
    }

    /// <summary>
    /// A feature of the host: registers types, after the features it depends on.
    /// </summary>
    public partial class OzFeature
    {
        /// <summary>Creates the feature.</summary>
        protected OzFeature()
        {
        }

        /// <summary>Registers the feature's types.</summary>
        protected virtual void DoRegisterTypes()
        {
        }

        /// <summary>The features this one needs.</summary>
        protected virtual OzFeature[] DoGetDependencies()
        {
            return new OzFeature[0];
        }

        internal OzFeature[] GetDependencies()
        {
            return DoGetDependencies() ?? new OzFeature[0];
        }

        internal void RegisterTypes()
        {
            DoRegisterTypes();
        }
    }

    /// <summary>
    /// The host's feature list.
    /// </summary>
    public partial class OzFeatureManager
    {
        private readonly List<OzFeature> _features = new List<OzFeature>();

        /// <summary>The feature list of the host.</summary>
        public static OzFeatureManager Instance { get; } = new OzFeatureManager();

        /// <summary>
        /// Adds a feature (its dependencies first) and registers its types; a feature is added once.
        /// </summary>
        public void Add(OzFeature feature)
        {
            lock (_features)
            {
                if (feature == null || _features.Contains(feature))
                {
                    return;
                }
                _features.Add(feature);
            }
            foreach (OzFeature dependency in feature.GetDependencies())
            {
                Add(dependency);
            }
            feature.RegisterTypes();
        }

        /// <summary>
        /// True when the feature was added.
        /// </summary>
        public bool Contains(OzFeature feature)
        {
            lock (_features)
            {
                return _features.Contains(feature);
            }
        }
    }

    /// <summary>
    /// One repeating entry of a background thread.
    /// </summary>
    public partial class OzHeartBeatEntry
    {
        private readonly object _lock = new object();
        private System.Threading.Timer _timer;

        /// <summary>The name of the entry.</summary>
        public string Name { get; private set; }

        /// <summary>The action run on each beat.</summary>
        public Action Action { get; private set; }

        /// <summary>The time between beats.</summary>
        public TimeSpan Interval { get; private set; }

        /// <summary>True while the entry repeats.</summary>
        public bool IsScheduled { get; private set; }

        internal OzHeartBeatEntry(string name, Action action, TimeSpan interval)
        {
            Name = name;
            Action = action;
            Interval = interval;
        }

        /// <summary>
        /// Runs the action once now, as a beat does; an exception is logged.
        /// </summary>
        public void Beat()
        {
            try
            {
                Action();
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, Name + ": " + ex.Message);
            }
        }

        internal void Start(bool runAtOnce)
        {
            lock (_lock)
            {
                IsScheduled = true;
                _timer = new System.Threading.Timer(_ => Elapsed(), null, runAtOnce ? TimeSpan.Zero : Interval, Timeout.InfiniteTimeSpan);
            }
        }

        internal void Stop()
        {
            lock (_lock)
            {
                IsScheduled = false;
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void Elapsed()
        {
            if (!IsScheduled)
            {
                return;
            }
            Beat();
            lock (_lock)
            {
                // The next beat is armed after this one finished, so beats never overlap.
                _timer?.Change(Interval, Timeout.InfiniteTimeSpan);
            }
        }
    }

    /// <summary>
    /// A background thread of the host that runs repeating entries.
    /// </summary>
    public partial class OzBackgroundThread
    {
        private readonly List<OzHeartBeatEntry> _entries = new List<OzHeartBeatEntry>();

        /// <summary>
        /// Runs the action every interval until the entry is unscheduled (with runAtOnce, first at once).
        /// </summary>
        public OzHeartBeatEntry Schedule(string name, Action action, TimeSpan interval, bool runAtOnce)
        {
            OzHeartBeatEntry entry = new OzHeartBeatEntry(name, action, interval);
            lock (_entries)
            {
                _entries.Add(entry);
            }
            entry.Start(runAtOnce);
            return entry;
        }

        /// <summary>
        /// Stops the entry.
        /// </summary>
        public void Unschedule(OzHeartBeatEntry entry)
        {
            if (entry == null)
            {
                return;
            }
            entry.Stop();
            lock (_entries)
            {
                _entries.Remove(entry);
            }
        }

        /// <summary>
        /// The scheduled entry of that name, or null.
        /// </summary>
        public OzHeartBeatEntry Find(string name)
        {
            lock (_entries)
            {
                return _entries.LastOrDefault(e => e.Name == name);
            }
        }
    }

    /// <summary>
    /// The host's background work feature.
    /// </summary>
    public partial class OzFeatureBackground : OzFeature
    {
        /// <summary>The background feature of the host.</summary>
        public static OzFeatureBackground Instance { get; } = new OzFeatureBackground();

        /// <summary>The background thread for short CPU work.</summary>
        public OzBackgroundThread BackgroundThreadCPUAsync { get; } = new OzBackgroundThread();

        private OzFeatureBackground()
        {
        }
    }

    /// <summary>
    /// Time helpers of the host.
    /// </summary>
    public static partial class OzDateTime
    {
        /// <summary>The local time now.</summary>
        public static DateTime Now => DateTime.Now;

        /// <summary>
        /// The time rounded up to a whole multiple of the step (a time already on one stays).
        /// </summary>
        public static DateTime RoundUp(DateTime time, TimeSpan step)
        {
            long ticks = (time.Ticks + step.Ticks - 1) / step.Ticks * step.Ticks;
            return new DateTime(ticks, time.Kind);
        }
    }

    /// <summary>
    /// A power (a service a connection or app offers: chat, folders, event log, ...).
    /// </summary>
    public partial class OzPower
    {
        /// <summary>The connection or app the power belongs to.</summary>
        public OzC Owner { get; internal set; }
    }

    /// <summary>
    /// The event log power.
    /// </summary>
    public partial class OzPowerEventLog : OzPower
    {
    }

    /// <summary>
    /// The folder list power.
    /// </summary>
    public partial class OzPowerFolderList : OzPower
    {
    }

    /// <summary>
    /// Holds the powers of a connection or app.
    /// </summary>
    public partial class OzPowerHost
    {
        private readonly OzC _owner;
        private readonly List<OzPower> _powers = new List<OzPower>();
        private readonly List<string> _names = new List<string>();

        /// <summary>
        /// Creates the power list of the connection.
        /// </summary>
        public OzPowerHost(OzC owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Creates a power of that type.
        /// </summary>
        public OzPower CreatePower(Type type)
        {
            OzPower power = (OzPower)Activator.CreateInstance(type, true);
            power.Owner = _owner;
            lock (_powers)
            {
                _powers.Add(power);
                _names.Add(type.Name);
            }
            return power;
        }

        /// <summary>
        /// Creates a power by its type name; the name is kept even when no such type is loaded.
        /// </summary>
        public OzPower CreatePower(string typeName)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("Ozeki." + typeName, false))
                .FirstOrDefault(t => t != null && typeof(OzPower).IsAssignableFrom(t));
            if (type != null)
            {
                return CreatePower(type);
            }
            lock (_powers)
            {
                _names.Add(typeName);
            }
            return null;
        }

        /// <summary>
        /// True when a power of that type was created.
        /// </summary>
        public bool HasPower<T>() where T : OzPower
        {
            return GetPower<T>() != null;
        }

        /// <summary>
        /// The power of that type, or null.
        /// </summary>
        public T GetPower<T>() where T : OzPower
        {
            lock (_powers)
            {
                return _powers.OfType<T>().FirstOrDefault();
            }
        }

        /// <summary>
        /// The names of the powers created.
        /// </summary>
        public List<string> GetPowerNames()
        {
            lock (_powers)
            {
                return new List<string>(_names);
            }
        }
    }

    /// <summary>
    /// A group of users.
    /// </summary>
    public partial class OzUserGroup
    {
        /// <summary>The name of the group.</summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// The host's user groups.
    /// </summary>
    public partial class OzUserGroupManager
    {
        /// <summary>The user groups of the host.</summary>
        public static OzUserGroupManager Instance { get; } = new OzUserGroupManager();

        /// <summary>The administrators' group.</summary>
        public OzUserGroup GroupAdministrators { get; } = new OzUserGroup { Name = "Administrators" };
    }

    /// <summary>
    /// A colour (alpha, red, green, blue).
    /// </summary>
    public partial class OzColor
    {
        /// <summary>Alpha.</summary>
        public byte A { get; set; }

        /// <summary>Red.</summary>
        public byte R { get; set; }

        /// <summary>Green.</summary>
        public byte G { get; set; }

        /// <summary>Blue.</summary>
        public byte B { get; set; }

        /// <summary>Creates a colour from its four parts.</summary>
        public OzColor(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        /// <summary>Red.</summary>
        public static OzColor Red => new OzColor(255, 255, 0, 0);

        /// <summary>Orange.</summary>
        public static OzColor Orange => new OzColor(255, 255, 165, 0);
    }
}
