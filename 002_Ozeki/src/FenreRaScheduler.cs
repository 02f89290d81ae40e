using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Ozeki.Core;
using System.Text.RegularExpressions;
using Ozeki;
using Ozeki.Ext.SmartGrid;

namespace Ozeki
{
    /// <summary>
    /// FenreRa to create schedulable task
    /// </summary>
    [DataContract(Name = "FenreRaScheduler", Namespace = "Ozeki")]
    [OzA_Icon("ScheduledEnvelope_top_menu.svg")]
    public class FenreRaScheduler : FenreRa
    {
        /// <summary>
        /// desctop icon
        /// </summary>
        public new const string Desktop_icon = "ScheduledEnvelope_top_menu.svg";

        /// <summary>
        /// singelton instance of this class
        /// </summary>
        private static FenreRaScheduler _instance;

        /// <summary>
        /// OzLogSource dedecated to scheduled tasks
        /// </summary>
        public OzLogSource SchedulerLogSource;

        /// <summary>
        /// Array of log sources
        /// </summary>
        public OzLogSource[] LogSources;

        /// <summary>
        /// Expected page name under the toolbar - calender
        /// </summary>
        public const string PageName_Calendar = "Calendar";

        /// <summary>
        /// Expected page name under the toolbar - log
        /// </summary>
        public const string PageName_Log = "Log";
        /// <summary>
        /// Expected page name under the toolbar - days
        /// </summary>
        public const string PageName_Day = "Days";

        /// <summary>
        /// timer checking if the scheduled task lookup is still running
        /// </summary>
        private Timer lastRun;

        /// <summary>
        /// the time when the monitored execion happened
        /// </summary>
        private DateTime _lastCheck;

        /// <summary>
        /// is one of the tasks running
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// Repeated task, which executes now and then to check if any task is due to execute
        /// </summary>
        private OzHeartBeatEntry _entry;

        /// <summary>
        /// the number of consecutive checks the monitored execution remained without activity
        /// </summary>
        uint warningDisabled;

        /// <summary>
        /// name for this application
        /// </summary>
        public override string AppName { get { return "Scheduler"; } }

        /// <summary>
        /// lock object for synchronisation
        /// </summary>
        private static readonly object _sync = new object();
        /// <summary>
        /// Both the desktop tile and the app header show the same image as the class attribute, so
        /// a new icon must be changed in both places.
        /// </summary>
        public override string Icon => Desktop_icon;

        /// <summary>
        /// singelton controler
        /// </summary>
        public static FenreRaScheduler Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync) // prevent creating multiple instances at the same time
                    {
                        // need a variable, because once it is not null, the parrallel running part won't trying to create a new instance, but starts to execut with a null instance
                        if (_instance == null)
                            _instance = new FenreRaScheduler();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// private constuctor for singelton implemantation
        /// </summary>
        private FenreRaScheduler()
            : base()
        {
        }

        /// <summary>
        /// Called when the app is created or loaded from the configuration. 
        /// </summary>   
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // The framework may build this object from saved configuration instead of through
            // Instance, so the loaded object replaces any cached singleton.
            _instance = this;
        }

        /// <summary>
        /// Settings up the logging mechanism
        /// </summary>
        private void setupLogging()
        {
            SchedulerLogSource = OzLogSource.Create("Task scheduler");

            // Scheduler warnings go to both the general app log and the dedicated task log.
            LogSources = new OzLogSource[] { Instance.LogSource, SchedulerLogSource };

            OzLogConsumerFileConfig logConfig = new OzLogConsumerFileConfig(System.IO.Path.Combine("Connections", "Scheduler.txt"));

            LogConsumer = new OzLogConsumerFile(logConfig);

            // Entries from this source are written to Scheduler.txt under Connections and kept out
            // of the system log.
            OzSystemLogger.RegisterLogConsumer(SchedulerLogSource, LogConsumer);
            OzSystemLogger.ExcludeFromSyslog(SchedulerLogSource);
        }

        /// <summary>
        /// Sends the message defined in the task
        /// </summary>
        /// <param name="task">sender task</param>
        /// <param name="time">time of the execution</param>
        public void Out(OzRepeatedTask task, DateTime time)
        {
            if (task == null)
                return;

            // The execution time is stored as text before sending, so it is recorded even when the
            // send then fails.
            task.LastExecutionTime = time.ToString();

            Out(Instance.ID, task.ToConnection, task.ToAddress, task.MessageText, task.Name, task.M.LogSource);
        }

        /// <summary>
        /// Sends the message defined in the task
        /// </summary>
        /// <param name="task">sender task</param>
        public void Out(OzOneTimeTask task)
        {
            if (task == null)
                return;

            Out(Instance.ID, task.ToConnection, task.ToAddress, task.MessageText, task.Name, task.M.LogSource);
        }


        /// <summary>
        /// Sends the message defined in the task
        /// </summary>
        private void Out(string id, string connection, string address, string message, string taskname, OzLogSource log)
        {
            try
            {
                OzLogger.Log(log, LogLevel.INFO, taskname + ": Task started!");

                OzMessage m = new OzMessage();

                // Messages leave from the scheduler's own connection, so routing rules can match
                // on it.
                m.FromConnection = id;

                // An empty connection or address is left unset, so the message goes wherever
                // routing sends it by default.
                if (!string.IsNullOrEmpty(connection))
                    m.ToConnection = connection;

                if (!string.IsNullOrEmpty(address))
                    m.ToAddress = address;

                m.Text = message;

                Instance.Msg.Out(m);
            }
            catch (Exception ex)
            {
                OzLogger.Log(log, LogLevel.ERROR, taskname + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the scheduled one time task with the given name,
        /// or it adds a schedule
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // System messages are passed on, so they never start or delete tasks.
            if (task.Message.IsSystemMessage())
                return OzProcResult.DONT_KNOW;

            string text = task.Message.Text;

            // The match is not anchored, so "unschedule" anywhere in the text counts, and
            // everything after it, quotes removed, is taken as the task name.
            Match m = Regex.Match(text, @"unschedule (.*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            if (m.Success)
            {
                string taskname = m.Groups[1].ToString();

                if (string.IsNullOrEmpty(taskname))
                    return OzProcResult.DONT_KNOW;

                taskname = taskname.Replace("'", "").Replace("\"", "");

                // Uses the same lock as scheduling, so a remove cannot interleave with a name
                // check and add.
                lock (_sync)
                {
                    OzOneTimeTask umod = OzOneTimeTaskManager.Instance.Select().Query().Find(x => x.Name == taskname);

                    if (umod != null)
                        OzOneTimeTaskManager.Instance.Remove(umod);
                }

                // The command is consumed even when no task had that name.
                return OzProcResult.CONSUMED;
            }

            return ScheduleStringParser(text);
        }

        /// <summary>
        /// Parses a schedule message and adds a one time task from it
        /// </summary>
        /// <param name="msgText">Recived message</param>
        /// <returns>CONSUMED if the task was scheduled</returns>
        private OzProcResult ScheduleStringParser(string msgText)
        {
            // Unlike "unschedule", this keyword is matched case-sensitively, at the start of the
            // text only.
            msgText = msgText.TrimStart();

            // msg is inly valid, when its start with "schedle"
            if (!msgText.StartsWith("schedule"))
                return OzProcResult.DONT_KNOW;

            // hazzsintjuk a szöveget
            List<string> lines = new List<string>();

            // The flags show whether a double-quoted or a single-quoted part is open. Closing one
            // kind resets the other, so, for example, 'it"s' stays one part.
            bool sign1 = false;
            bool sign2 = false;

            string t = string.Empty;

            string s = string.Empty;

            foreach (char ch in msgText)
            {
                if (SplitWithMarker(lines, ch, '\"', ref sign1, ref t, ref s))
                    sign2 = false;

                if (SplitWithMarker(lines, ch, '\'', ref sign2, ref s, ref t))
                    sign1 = false;
            }

            // a stringből csak akkor dolgozunk, ha legalalább 2 részre szedhető
            if (lines.Count < 2)
                return OzProcResult.DONT_KNOW;

            // valamilyen formatumó dátumot szedünk ki a stringből, ez lesz az a dátum, amikor a szöveget maj ekell elküldeni
            Match m = Regex.Match(msgText, datePaterns, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            if (!m.Success)
                return OzProcResult.DONT_KNOW;

            DateTime date;

            // The matched text is parsed with the current culture, so separators the pattern
            // accepts may still fail to parse.
            if (!DateTime.TryParse(m.Value, out date))
                return OzProcResult.DONT_KNOW;

            // A time in the past is rejected, otherwise the task would run at the next check.
            if (DateTime.Now > date)
                return OzProcResult.DONT_KNOW;

            // the first part is the task name, the second one is the message text
            lock (_sync)
            {
                // A duplicate name is rejected here, as well as by the manager's unique-name
                // constraint.
                if (OzOneTimeTaskManager.Instance.Select().Query().Exists(x => x.Name == lines[0]))
                    return OzProcResult.DONT_KNOW;

                OzOneTimeTask task = new OzOneTimeTask(lines, date);

                OzOneTimeTaskManager.Instance.Add(task);
            }

            return OzProcResult.CONSUMED;
        }

        /// <summary>
        /// unwraping markers and putting the text in the right list 
        /// </summary>
        /// <param name="lines">list of the unwrapped parts</param>
        /// <param name="ch">The current character</param>
        /// <param name="marker">the marker character</param>
        /// <param name="sign">current condition</param>
        /// <param name="s">string that should be modified</param>
        /// <param name="t">the other string, cleared at the end of a part</param>
        private bool SplitWithMarker(List<string> lines, char ch, char marker, ref bool sign, ref string s, ref string t)
        {
            // ha a marrkereket olvastuk
            if (sign && ch != marker)
                s += ch;

            // Each marker flips the open state. Closing a part stores it, unless it is empty, and
            // clears both buffers.
            if (ch == marker)
            {
                sign = !sign;

                if (!sign)
                {
                    if (!string.IsNullOrEmpty(s))
                        lines.Add(s);
                                        
                    s = string.Empty;
                    t = string.Empty;

                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Year, month, day, then hours:minutes. The separators between date parts may be any
        /// character, for example 2030-1-2 8:05.
        /// </summary>
        private static string datePaterns = @"(\d{4}).(\d{2}|\d{1}).(\d{2}|\d{1}) (\d{2}|\d{1}):(\d{2}|\d{1})";

        /// <summary>
        /// Create the start page for this application
        /// </summary>
        public override void CreatePages()
        {
            CreateRootNode();
            CreateAppPages();
        }

        private void CreateRootNode()
        {
            //
            // Create sitestructure (as tree)
            //
            AppSitemap = OzSiteMap.Instance.AddChild(AppName, default(OzVisibility));

            AppSitemap.Prefix = AppName;

            // add access right to manager groups
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);

            //
            // create GPC that is located in the tile bar (main page of the Application)
            //
            OzGPC_SessionContainer<OzGPC_TitleBarWithX> titlebar = new OzGPC_SessionContainer<OzGPC_TitleBarWithX>();
            titlebar.InitParam = new object[] { this };

            AppSitemap.SetTitle(titlebar);

            OzGPC_DateTimeClock clock = new OzGPC_DateTimeClock() { HideIfScreenSmall = true };

            clock.CSS.Box.MarginTop = "-20px";

            clock.CSSUpdate();

            // Creating the tool bar
            AppSitemap.SetToolbar(new OzGPC_Toolbar_TaskScheduler(this, clock));
            //
            // create a menu structure (a tree inside a DIV)
            //
            AppSitemap.SetMenu(new OzGPC_AppMenu(CreateMenu()));
        }

        private void CreateAppPages()
        {
            OzGSN fileMenu = AppSitemap.AddChild("File", OzVisibility.NAVIGATION);

            fileMenu.AddChildType("Home", typeof(Page_Scheduler_Home), OzVisibility.EXPORT, "Home.svg");
            fileMenu.AddChildType(FenreRaScheduler.PageName_Calendar, typeof(Page_Scheduler_Calendar), OzVisibility.EXPORT, "SchedulerCalendar.svg");
            fileMenu.AddChildType(FenreRaScheduler.PageName_Day, typeof(Page_Scheduler_Days), OzVisibility.EXPORT, "Sun_with_Glasses_top_menu.svg");

            fileMenu.AddSeparator();
            fileMenu.AddChildType("Preferences", typeof(Page_Scheduler_Details), OzVisibility.EXPORT, "Cog_TypeIcon.svg");

            OzGSN helpMenu = AppSitemap.AddChild("Help", OzVisibility.NAVIGATION);

            helpMenu.AddChildType(FenreRaScheduler.PageName_Log, typeof(Page_Scheduler_Log), OzVisibility.EXPORT, "Log_top_menu.svg");
        }

        /// Create all OzPower for this application.
        protected override void CreatePowers()
        {
            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerFolderList));           
            PowerHost.CreatePower("OzPowerChat");
            PowerHost.CreatePower("OzPowerChat_ForwardOutToNetwork");
            PowerHost.CreatePower("OzPowerFriendManagement");
        }

        protected override void StartApp()
        {
            // Created here, before the heartbeat is scheduled, because both execute methods lock
            // on it.
            _syncScheduledExecution = new object();

            this.setupLogging();

            OzLogger.Log(SchedulerLogSource, LogLevel.INFO, "Starting task scheduler");

            // The first check covers the interval starting from the next whole minute.
            _lastCheck = OzDateTime.RoundUp(DateTime.Now, TimeSpan.FromMinutes(1));

            startHealthChecktimer();

            scheduleExecution();
        }

        private void startHealthChecktimer()
        {
            OzLogger.Log(SchedulerLogSource, LogLevel.INFO, "Starting load monitor");

            warningDisabled = 0;

            // Checks every 150 seconds, that is, 2.5 minutes.
            lastRun = new Timer(150000);

            lastRun.Elapsed += new ElapsedEventHandler(LastRun_Elapsed);

            lastRun.Start();
        }

        private void scheduleExecution()
        {
            OzLogger.Log(SchedulerLogSource, LogLevel.INFO, "Registering tasks");

            _entry = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("FenreRaScheduler/scheduleExecution",
                new Action(() =>
                {
                    // Repeated tasks run before one-time tasks on each one-minute beat.
                    RepeatedExecute();

                    OnTimeExecute();
                }),
                TimeSpan.FromMinutes(1),
                false);
        }

        /// <summary>
        /// Checks if the last task lookup happened more than 5 minute before. If so logs this incident
        /// </summary>
        private void LastRun_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_lastCheck.AddMinutes(5) < OzDateTime.Now)
            {
                // Stays silent until 10 stale checks in a row, about 25 minutes, then warns on
                // every later stale check.
                if (warningDisabled++ >= 10)
                    OzLogger.Log(LogSources, LogLevel.WARNING, "The last scheduled task lookup happened more then 5 minutes ago! The system might be overloaded");
            }
            else
                warningDisabled = 0;
        }

        protected override void StopApp()
        {
            OzLogger.Log(SchedulerLogSource, LogLevel.INFO, "Unegistering tasks");

            lastRun.Stop();

            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(_entry);
        }

        private void OnTimeExecute()
        {
            // The flag is checked both before and inside the lock, so a busy pass is skipped
            // without waiting for the lock.
            if (_isRunning)
                return;

            lock (_syncScheduledExecution)
            {
                if (_isRunning)
                    return;

                List<OzOneTimeTask> tasks = OzOneTimeTaskManager.Instance.Select().Query();

                if (tasks.Count == 0)
                    return; 

                _isRunning = true;

                // Each task decides for itself if it is due, and removes itself after sending.
                foreach (OzOneTimeTask task in tasks)
                {
                    task.Execute();
                }

                _isRunning = false;
            }
        }

        private object _syncScheduledExecution;

        private void RepeatedExecute()
        {
            if (_isRunning)
            {
                OzLogger.Log(SchedulerLogSource, LogLevel.INFO, AppName + " app still running.");
                return;
            }

            lock (_syncScheduledExecution)
            {
                if (_isRunning)
                {
                    OzLogger.Log(SchedulerLogSource, LogLevel.INFO, AppName + " app still running.");
                    return;
                }

                // The interval end is rounded up to a whole minute, so each task window is
                // (_lastCheck, time].
                DateTime time = OzDateTime.RoundUp(DateTime.Now, TimeSpan.FromMinutes(1));

                List<OzRepeatedTask> tasks = OzRepeatedTaskManager.Instance.Select().Query();

                OzLogger.Log(SchedulerLogSource, LogLevel.INFO, "Checking if tasks are due (" + tasks.Count.ToString() + " tasks). Checking for interval: " + _lastCheck.ToString() + " - " + time.ToString());

                // With no tasks the window still moves forward, so tasks added later are not run
                // for times that are already past.
                if (tasks.Count == 0)
                {
                    _lastCheck = time;
                    return;
                }

                // Skips a second pass in the same minute, so no task runs twice for one window.
                if (time == _lastCheck)
                    return;

                _isRunning = true;

                foreach (OzRepeatedTask task in tasks)
                {
                    task.Execute(_lastCheck, time);
                }

                _isRunning = false;

                // The window moves forward only after every task in it has run.
                _lastCheck = time;
            }
        }
    }
}
