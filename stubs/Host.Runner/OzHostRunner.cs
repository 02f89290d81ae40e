// The host's start: it does the host program's part and no more. It creates the plug-in loaders and
// runs them, installs the apps no loader installs, starts every installed app, prints each message
// the apps send out (and what the connection it was delivered to returned) and the tray balloons, and
// delivers typed lines "<connection> <text>" as messages (GUI and device lines are taken first).

namespace Ozeki
{
    /// <summary>
    /// Starts the plug-ins and apps as the host does, and delivers typed lines as messages.
    /// </summary>
    public class OzHostRunner
    {
        /// <summary>The connection typed lines come from.</summary>
        public const string ConsoleConnection = "console";

        private readonly TextWriter _output;

        /// <summary>
        /// The plug-in loaders, run in this order. Add a plug-in's loader here.
        /// </summary>
        public List<OzLoader> Loaders { get; } = new List<OzLoader>
        {
            new OzExt_Scheduler(),
            new Loader_Sensors(),
        };

        /// <summary>
        /// Apps installed by the host itself (no loader installs them). Add such an app here.
        /// </summary>
        public List<Func<FenreRa>> AppsToInstall { get; } = new List<Func<FenreRa>>
        {
            () => FenreRaSMSGw.Instance,
        };

        /// <summary>
        /// Creates the host start; it prints to the writer.
        /// </summary>
        public OzHostRunner(TextWriter output)
        {
            _output = TextWriter.Synchronized(output);
        }

        /// <summary>
        /// Runs the loaders (types, features, apps), installs the host's own apps, then starts every
        /// installed app that is not running yet (pages, powers, start).
        /// </summary>
        public void Start()
        {
            OzMessageRouter.Instance.OnMessageOut += router_OnMessageOut;
            OzMessageRouter.Instance.OnMessageDelivered += router_OnMessageDelivered;
            OzFeatureTrayIcon.Instance.OnBalloonHint += tray_OnBalloonHint;

            foreach (OzLoader loader in Loaders)
            {
                loader.CreateTypes(this);
            }
            foreach (OzLoader loader in Loaders)
            {
                loader.CreateFeatures(this);
            }
            foreach (OzLoader loader in Loaders)
            {
                loader.CreateApps(this);
            }
            foreach (Func<FenreRa> app in AppsToInstall)
            {
                FenreRaMan_Installed.Instance.InstallIfNotInstalled(app());
            }

            foreach (FenreRa app in FenreRaMan_Installed.Instance.Select().Query())
            {
                if (app.IsStarted)
                {
                    continue;
                }
                app.CreatePages();
                app.HostCreatePowers();
                app.HostStartApp();
                _output.WriteLine("Started " + app.AppName + " (connection " + app.ID + ")");
            }
        }

        /// <summary>
        /// Delivers a typed line "&lt;connection&gt; &lt;text&gt;" as a message to the connection whose
        /// name (or ID) is the longest the line starts with, and
        /// returns what its In method returned (null when no such connection exists). GUI lines
        /// (see <see cref="OzHostGui.HandleLine"/>) and device lines (see
        /// <see cref="OzDeviceHost.HandleLine"/>) are taken first and return null.
        /// </summary>
        public OzProcResult? Deliver(string line)
        {
            line = (line ?? "").Trim();
            if (OzHostGui.HandleLine(line, _output) || OzDeviceHost.HandleLine(line, _output))
            {
                return null;
            }
            if (line.Length == 0)
            {
                return null;
            }

            // The longest connection name the line starts with (a name may hold spaces).
            OzC target = OzMessageRouter.Instance.FindAtStart(line, out string text);
            if (target == null)
            {
                _output.WriteLine("No connection named '" + line.Split(' ')[0] + "'");
                return null;
            }

            OzMessage message = new OzMessage
            {
                FromConnection = ConsoleConnection,
                ToConnection = target.ID,
                Text = text,
            };
            return OzMessageRouter.Instance.Deliver(target, message);
        }

        /// <summary>
        /// Stops the running apps and stops printing.
        /// </summary>
        public void Stop()
        {
            foreach (FenreRa app in FenreRaMan_Installed.Instance.Select().Query())
            {
                app.HostStopApp();
            }
            OzMessageRouter.Instance.OnMessageOut -= router_OnMessageOut;
            OzMessageRouter.Instance.OnMessageDelivered -= router_OnMessageDelivered;
            OzFeatureTrayIcon.Instance.OnBalloonHint -= tray_OnBalloonHint;
        }

        private void router_OnMessageOut(object sender, OzEventArgs<OzMessage> e)
        {
            _output.WriteLine("OUT " + e.Item);
        }

        private void tray_OnBalloonHint(object sender, OzEventArgs<OzTrayStatusHint> e)
        {
            _output.WriteLine("TRAY " + e.Item.Title + ": " + e.Item.Text);
        }

        private void router_OnMessageDelivered(object sender, OzEventArgs<OzMessageDeliveryTask> e)
        {
            _output.WriteLine("IN " + e.Item.Target.ID + ": " + e.Item.Result);
        }
    }
}
