/*
 * Checks the scheduler app inside the shared host: what its loader registers, what its start logs
 * and schedules, the schedule and unschedule commands delivered through the fixture's runner,
 * one-time and repeated tasks, calendar days and the pages. Heartbeat.Beat runs one scheduler
 * check on demand, and Execute runs a repeated task over a chosen window, so no test waits on the
 * clock. Every task or day a test creates is removed in a finally block, because the host and its
 * managers are shared by the whole collection. RepeatedTask and OneTimeTask look tasks up by name
 * and give null when none matches.
 */
using System.Globalization;
using Ozeki.Tests.Host;
using Xunit;

namespace Ozeki.Tests.Scheduler
{
    /// <summary>
    /// The scheduler's jobs, from the host start: loader, app start, the schedule and unschedule
    /// commands, one-time and repeated tasks, and the pages.
    /// </summary>
    [Collection("Host")]
    public class SchedulerJobTests
    {
        private readonly HostFixture _host;

        public SchedulerJobTests(HostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void Loader_RegistersCalendarFeature_InstallsSchedulerUnderAdministrativeTools()
        {
            Assert.True(OzFeatureManager.Instance.Contains(OzFeatureCalendar.Instance));
            // Calendar days are created through the special-day type selector, which offers the
            // editable day type.
            Assert.Equal(typeof(OzTypeSelector_SpecialDay), OzEntityDescription.Create(typeof(OzCalendarDay)).TypeSelector);
            Assert.Contains(typeof(OzCalendarDayEditable), new OzTypeSelector_SpecialDay().Options);

            FenreRaScheduler app = FenreRaScheduler.Instance;
            Assert.Contains(app, FenreRaMan_Installed.Instance.Select().Query());
            // The scheduler is installed but can't go on the desktop; its start menu entry is
            // under Administrative Tools.
            Assert.False(app.CanInstallOnDesktop);
            Assert.Equal("Administrative Tools", app.StartmenuSubfolder);
        }

        [Fact]
        public void Start_LogsToSchedulerFile_ArmsHealthCheck_SchedulesOneMinuteHeartbeat()
        {
            Assert.True(FenreRaScheduler.Instance.IsStarted);
            // The log file is read from the Connections folder, relative to the working directory.
            string log = File.ReadAllText(Path.Combine("Connections", "Scheduler.txt"));
            Assert.Contains("Starting task scheduler", log);
            Assert.Contains("Starting load monitor", log);
            Assert.Contains("Registering tasks", log);

            // The fixture records the heartbeat that the start scheduled, so Beat can run it by
            // hand.
            Assert.True(_host.HeartbeatWasScheduled);
            Assert.Equal(TimeSpan.FromMinutes(1), _host.Heartbeat.Interval);
            _host.Heartbeat.Beat();
            // One beat writes the due check to the same log.
            Assert.Contains("Checking if tasks are due", File.ReadAllText(Path.Combine("Connections", "Scheduler.txt")));
        }

        [Fact]
        public void ScheduleCommand_CreatesOneTimeTask_InFourAndTwoPartForm()
        {
            // The commands run under the invariant culture, so the date text is read the same on
            // every machine.
            InvariantCulture(() =>
            {
                // Four-part form: name, text, connection and address, then date and time.
                Assert.Equal(OzProcResult.CONSUMED, _host.Runner.Deliver("Scheduler schedule 'job3a' 'hello' 'SMS' '+3620' 2030.1.2 8:05"));
                // Two-part form with double quotes: with no connection given, the task goes to the
                // scheduler itself with no address, as asserted below.
                Assert.Equal(OzProcResult.CONSUMED, _host.Runner.Deliver("Scheduler schedule \"job3b\" \"to myself\" 2030-1-2 8:05"));
            });

            OzOneTimeTask four = OneTimeTask("job3a");
            OzOneTimeTask two = OneTimeTask("job3b");
            try
            {
                Assert.Equal(("hello", "SMS", "+3620", new DateTime(2030, 1, 2, 8, 5, 0)), (four.MessageText, four.ToConnection, four.ToAddress, four.TimeStamp));
                Assert.Equal(("to myself", FenreRaScheduler.Instance.ID, null), (two.MessageText, two.ToConnection, two.ToAddress));
            }
            finally
            {
                OzOneTimeTaskManager.Instance.Remove(four);
                OzOneTimeTaskManager.Instance.Remove(two);
            }
        }

        [Fact]
        public void ScheduleCommand_RefusesBadDatePastDateTakenNameAndTooFewParts()
        {
            InvariantCulture(() =>
            {
                Assert.Equal(OzProcResult.CONSUMED, _host.Runner.Deliver("Scheduler schedule 'taken' 'a' 2030.1.2 8:05"));
                try
                {
                    // A taken name gives DONT_KNOW, and the first task's text "a" is kept.
                    Assert.Equal(OzProcResult.DONT_KNOW, _host.Runner.Deliver("Scheduler schedule 'taken' 'b' 2030.1.3 8:05"));
                    // Month 13 and day 45 make the date invalid.
                    Assert.Equal(OzProcResult.DONT_KNOW, _host.Runner.Deliver("Scheduler schedule 'bad' 'b' 2030.13.45 8:05"));
                    Assert.Equal(OzProcResult.DONT_KNOW, _host.Runner.Deliver("Scheduler schedule 'past' 'b' 2001.1.2 8:05"));
                    Assert.Equal(OzProcResult.DONT_KNOW, _host.Runner.Deliver("Scheduler schedule 'onepart' 2030.1.2 8:05"));
                    // "Schedule" with a capital S is not taken as the command.
                    Assert.Equal(OzProcResult.DONT_KNOW, _host.Runner.Deliver("Scheduler Schedule 'upper' 'b' 2030.1.2 8:05"));
                    Assert.All(new[] { "bad", "past", "onepart", "upper" }, n => Assert.Null(OneTimeTask(n)));
                    Assert.Equal("a", OneTimeTask("taken").MessageText);
                }
                finally
                {
                    OzOneTimeTaskManager.Instance.Remove(OneTimeTask("taken"));
                }
            });
        }

        [Fact]
        public void DueOneTimeTask_IsSentAtTheNextBeatAndRemoved_LaterTaskStays()
        {
            // A time stamp one minute in the past makes the task due at the next beat.
            string at = "&TimeStamp=" + DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.StartsWith("Added ", _host.Console.Type(".new OzOneTimeTask Name=job3due&MessageText=due text&ToConnection=Elsewhere&ToAddress=+3630" + at).Single());
            // This task gets no TimeStamp, and the test expects it not to be due at this beat.
            Assert.StartsWith("Added ", _host.Console.Type(".new OzOneTimeTask Name=job3later&MessageText=later text").Single());
            OzOneTimeTask later = OneTimeTask("job3later");
            try
            {
                _host.Heartbeat.Beat();

                OzMessage sent = Assert.Single(_host.SentWithText("due text"));
                // The message goes from the scheduler to the task's connection and address.
                Assert.Equal((FenreRaScheduler.Instance.ID, "Elsewhere", "+3630"), (sent.FromConnection, sent.ToConnection, sent.ToAddress));
                // A one-time task is removed once it has been sent.
                Assert.Null(OneTimeTask("job3due"));
                Assert.Empty(_host.SentWithText("later text"));
                Assert.NotNull(OneTimeTask("job3later"));
            }
            finally
            {
                OzOneTimeTaskManager.Instance.Remove(later);
            }
        }

        [Fact]
        public void UnscheduleCommand_RemovesTheTask_AndIsConsumedForAnUnknownName()
        {
            InvariantCulture(() => _host.Runner.Deliver("Scheduler schedule 'job4' 'x' 2030.1.2 8:05"));
            Assert.NotNull(OneTimeTask("job4"));

            Assert.Equal(OzProcResult.CONSUMED, _host.Runner.Deliver("Scheduler unschedule 'job4'"));
            Assert.Null(OneTimeTask("job4"));
            // An unknown name is still CONSUMED; the command doesn't fall through to other
            // handlers.
            Assert.Equal(OzProcResult.CONSUMED, _host.Runner.Deliver("Scheduler unschedule nosuchtask"));
        }

        [Fact]
        public void RepeatedTask_CreatedFromItsForm_IsSentOnItsMinute_GridTestButtonSendsAtOnce_SwitchSavesEnabled()
        {
            HostConsole console = _host.Console;
            // The form refuses a repeated task without Minutes, and nothing is saved.
            Assert.Contains("Refused: Minutes must not be empty", console.Type(".new OzRepeatedTask Name=job5none&ToConnection=SMS&MessageText=none"));
            Assert.Contains("Added job5; SMS -> job5 text", console.Type(".new OzRepeatedTask Name=job5&ToConnection=SMS&MessageText=job5 text&Minutes=2,40&Hours=10"));
            OzRepeatedTask task = RepeatedTask("job5");
            List<OzRepeatedTask> saved = new List<OzRepeatedTask>();
            EventHandler<OzEventArgs<OzRepeatedTask>> onUpdated = (s, e) => saved.Add(e.Item);
            OzRepeatedTaskManager.Instance.OnItemUpdated += onUpdated;
            try
            {
                Assert.Null(RepeatedTask("job5none"));
                // Hours=10 with Minutes 2 and 40: the window 10:00 to 10:05 holds minute 2 only,
                // so one message is sent and the last execution reads 10:02.
                task.Execute(new DateTime(2031, 3, 4, 10, 0, 0), new DateTime(2031, 3, 4, 10, 5, 0));
                OzMessage sent = Assert.Single(_host.SentWithText("job5 text"));
                Assert.Equal("SMS", sent.ToConnection);
                Assert.Equal("2031.03.04 10:02", task.LastExecutionTime);
                // The execution saved the task once, through OnItemUpdated.
                Assert.Equal(new[] { task }, saved);

                List<string> grid = console.Type(".list OzRepeatedTask");
                Assert.Contains(grid, l => l.Contains("job5 | SMS |  | job5 text | 2031.03.04 10:02 | ["));
                // Clicking the switch turns the task off.
                Assert.Contains("Clicked [" + HostConsole.Control(grid, "job5 |", "switch on") + "]", console.Type(".click " + HostConsole.Control(grid, "job5 |", "switch on")));
                Assert.False(task.Enabled);
                console.Type(".click " + HostConsole.Control(grid, "job5 |", "button Test"));
                // The Test button sends at once, even while the task is off.
                Assert.Equal(2, _host.SentWithText("job5 text").Count);
                // Setting the switch on enables the task again.
                Assert.Contains(console.Type(".set " + HostConsole.Control(grid, "job5 |", "switch") + " on"), l => l.Contains("job5 |") && l.Contains("switch on"));
                Assert.True(task.Enabled);
                Assert.Equal(4, saved.Count);
            }
            finally
            {
                OzRepeatedTaskManager.Instance.OnItemUpdated -= onUpdated;
                OzRepeatedTaskManager.Instance.Remove(task);
            }
        }

        [Fact]
        public void CalendarDayTypesAndDays_CreatedFromTheirForms_ExcludeAndIncludeTheirTasks()
        {
            HostConsole console = _host.Console;
            // Feast becomes the third day type, after Holiday and Workday.
            Assert.Contains("Added Feast", console.Type(".new OzCalendarDayType Name=Feast&Color=#00FF00"));
            OzCalendarDayType feast = OzCalendarDayTypeManager_TaskScheduler.Instance.Select().Query().Single(t => t.Name == "Feast");
            // 2031.03.04, a Tuesday, is made a Feast day.
            console.Type(".new OzCalendarDay Date=2031.03.04&Type=Feast");
            OzCalendarDay day = OzCalendarDayManager_TaskScheduler.Instance.Select().Query().Single(d => d.Day == "2031.03.04");
            console.Type(".new OzRepeatedTask Name=calEx&ToConnection=SMS&MessageText=cal ex&Minutes=1&ExcludeDay=Feast");
            // calIn runs on Mondays and on Feast days; calEx runs every day except Feast days.
            console.Type(".new OzRepeatedTask Name=calIn&ToConnection=SMS&MessageText=cal in&Minutes=1&DayOfWeek=Monday&IncludeDay=Feast");
            try
            {
                Assert.IsType<OzCalendarDayEditable>(day);
                // A day stores the IDs of its types.
                Assert.Equal(new[] { feast.ID }, day.DayType);
                Assert.Contains(console.Type(".page Scheduler/Calendar"), l => l.Contains("3: Feast | #00FF00"));

                // Runs both tasks 10:00 to 10:05 on the feast Tuesday and on the ordinary
                // Wednesday after it.
                foreach (DateTime from in new[] { new DateTime(2031, 3, 4, 10, 0, 0), new DateTime(2031, 3, 5, 10, 0, 0) })
                {
                    RepeatedTask("calEx").Execute(from, from.AddMinutes(5));
                    RepeatedTask("calIn").Execute(from, from.AddMinutes(5));
                }

                // The feast day (a Tuesday) stops the excluded task and lets the Monday-only task run.
                Assert.Equal("2031.03.05 10:01", RepeatedTask("calEx").LastExecutionTime);
                Assert.Single(_host.SentWithText("cal ex"));
                // calIn didn't run on the Wednesday, so its last run stays on the feast day.
                Assert.Equal("2031.03.04 10:01", RepeatedTask("calIn").LastExecutionTime);
                Assert.Single(_host.SentWithText("cal in"));
            }
            finally
            {
                OzRepeatedTaskManager.Instance.Remove(RepeatedTask("calEx"));
                OzRepeatedTaskManager.Instance.Remove(RepeatedTask("calIn"));
                // The day is removed before the day type it refers to.
                OzCalendarDayManager_TaskScheduler.Instance.Remove(day);
                OzCalendarDayTypeManager_TaskScheduler.Instance.Remove(feast);
            }
        }

        [Fact]
        public void Pages_OpenFromTheMenu_ToolbarAndPowersBuild()
        {
            FenreRaScheduler app = FenreRaScheduler.Instance;
            OzGSN root = OzSiteMap.Instance.FindChild("Scheduler");
            Assert.Same(app.AppSitemap, root);
            // Only administrators may open the scheduler's pages.
            Assert.Contains(OzUserGroupManager.Instance.GroupAdministrators, root.AllowedUserGroups);
            // "|" entries are separators between the toolbar's page buttons.
            Assert.Equal(new[] { "/Scheduler/Home", "|", "/Scheduler/Calendar", "/Scheduler/Days", "|", "/Scheduler/Log" }, root.Toolbar.Items);

            HostConsole console = _host.Console;
            List<string> menus = console.Type(".menus Scheduler");
            Assert.Equal(new[] { "File", "  Home [Page_Scheduler_Home]", "  Calendar [Page_Scheduler_Calendar]", "  Days [Page_Scheduler_Days]", "  ---- (hidden)",
                "  Preferences [Page_Scheduler_Details]", "Help", "  Log [Page_Scheduler_Log]" }, menus);

            List<string> home = console.Type(".page Scheduler/Home");
            Assert.Equal("tab Repeated task", home[0]);
            // The repeated task grid starts empty, with its columns in this order.
            Assert.Contains("  grid of Repeated Task (0 rows): Task name | To connection | To address | Message text | Last execution | Enable | Test", home);
            Assert.Contains("    export/import as .ozscrts", home);
            Assert.Contains("tab One time task", home);
            Assert.Contains("    export/import as .ozscots", home);
            List<string> days = console.Type(".page Scheduler/Days");
            // The two predefined day types, and no special days yet.
            Assert.Equal(new[] { "grid of Day type (2 rows): Name | Color", "  1: Holiday | #FF0000", "  2: Workday | #FFA500", "grid of Special day (0 rows): Day" }, days);
            Assert.Equal(new[] { "Page_Scheduler_Details", "  OzGPC_Container" }, console.Type(".page Scheduler/Preferences"));
            Assert.Equal(new[] { "log viewer of 'Task scheduler' (last 500 lines)" }, console.Type(".page Scheduler/Log"));
            // The form's day choice lists the day types after "- Not defined -".
            Assert.Contains("choice (- Not defined -, Holiday, Workday)", console.Type(".form OzRepeatedTask").Select(l => l.Trim()));

            // The powers are listed in their registration order.
            Assert.Equal(new[] { "OzPowerEventLog", "OzPowerFolderList", "OzPowerChat", "OzPowerChat_ForwardOutToNetwork", "OzPowerFriendManagement" }, app.PowerHost.GetPowerNames());
        }

        private static OzRepeatedTask RepeatedTask(string name)
        {
            return OzRepeatedTaskManager.Instance.Select().Query().Find(t => t.Name == name);
        }

        private static OzOneTimeTask OneTimeTask(string name)
        {
            return OzOneTimeTaskManager.Instance.Select().Query().Find(t => t.Name == name);
        }

        /// <summary>
        /// The previous culture is restored even when the action fails, so later tests on the
        /// thread see it.
        /// </summary>
        private static void InvariantCulture(Action action)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
