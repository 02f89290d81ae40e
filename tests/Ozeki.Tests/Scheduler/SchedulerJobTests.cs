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
            Assert.Equal(typeof(OzTypeSelector_SpecialDay), OzEntityDescription.Create(typeof(OzCalendarDay)).TypeSelector);
            Assert.Contains(typeof(OzCalendarDayEditable), new OzTypeSelector_SpecialDay().Options);

            FenreRaScheduler app = FenreRaScheduler.Instance;
            Assert.Contains(app, FenreRaMan_Installed.Instance.Select().Query());
            Assert.False(app.CanInstallOnDesktop);
            Assert.Equal("Administrative Tools", app.StartmenuSubfolder);
        }

        [Fact]
        public void Start_LogsToSchedulerFile_ArmsHealthCheck_SchedulesOneMinuteHeartbeat()
        {
            Assert.True(FenreRaScheduler.Instance.IsStarted);
            string log = File.ReadAllText(Path.Combine("Connections", "Scheduler.txt"));
            Assert.Contains("Starting task scheduler", log);
            Assert.Contains("Starting load monitor", log);
            Assert.Contains("Registering tasks", log);

            Assert.True(_host.HeartbeatWasScheduled);
            Assert.Equal(TimeSpan.FromMinutes(1), _host.Heartbeat.Interval);
            _host.Heartbeat.Beat();
            Assert.Contains("Checking if tasks are due", File.ReadAllText(Path.Combine("Connections", "Scheduler.txt")));
        }

        [Fact]
        public void ScheduleCommand_CreatesOneTimeTask_InFourAndTwoPartForm()
        {
            InvariantCulture(() =>
            {
                Assert.Equal(OzProcResult.CONSUMED, _host.Runner.Deliver("Scheduler schedule 'job3a' 'hello' 'SMS' '+3620' 2030.1.2 8:05"));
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
                    Assert.Equal(OzProcResult.DONT_KNOW, _host.Runner.Deliver("Scheduler schedule 'taken' 'b' 2030.1.3 8:05"));
                    Assert.Equal(OzProcResult.DONT_KNOW, _host.Runner.Deliver("Scheduler schedule 'bad' 'b' 2030.13.45 8:05"));
                    Assert.Equal(OzProcResult.DONT_KNOW, _host.Runner.Deliver("Scheduler schedule 'past' 'b' 2001.1.2 8:05"));
                    Assert.Equal(OzProcResult.DONT_KNOW, _host.Runner.Deliver("Scheduler schedule 'onepart' 2030.1.2 8:05"));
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
            OzOneTimeTask due = new OzOneTimeTask { Name = "job3due", MessageText = "due text", ToConnection = "Elsewhere", ToAddress = "+3630", TimeStamp = DateTime.Now.AddMinutes(-1) };
            OzOneTimeTask later = new OzOneTimeTask { Name = "job3later", MessageText = "later text", TimeStamp = DateTime.Now.AddHours(1) };
            Assert.True(OzOneTimeTaskManager.Instance.Add(due));
            Assert.True(OzOneTimeTaskManager.Instance.Add(later));
            try
            {
                _host.Heartbeat.Beat();

                OzMessage sent = Assert.Single(_host.SentWithText("due text"));
                Assert.Equal((FenreRaScheduler.Instance.ID, "Elsewhere", "+3630"), (sent.FromConnection, sent.ToConnection, sent.ToAddress));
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
            Assert.Equal(OzProcResult.CONSUMED, _host.Runner.Deliver("Scheduler unschedule nosuchtask"));
        }

        [Fact]
        public void RepeatedTask_IsSentOnItsMinute_TestButtonSendsAtOnce_SwitchSavesEnabled()
        {
            OzRepeatedTask task = SchedulerRuleTests.NewTask("job5", "job5 text", minutes: new[] { "2" });
            List<OzRepeatedTask> saved = new List<OzRepeatedTask>();
            EventHandler<OzEventArgs<OzRepeatedTask>> onUpdated = (s, e) => saved.Add(e.Item);
            OzRepeatedTaskManager.Instance.OnItemUpdated += onUpdated;
            try
            {
                task.Execute(new DateTime(2031, 3, 4, 10, 0, 0), new DateTime(2031, 3, 4, 10, 5, 0));
                OzMessage sent = Assert.Single(_host.SentWithText("job5 text"));
                Assert.Equal("SMS", sent.ToConnection);
                Assert.Equal("2031.03.04 10:02", task.LastExecutionTime);
                Assert.Equal(new[] { task }, saved);

                task.Enabled = false;
                new OzGPC_TaskTestButton(task).CallOnClick(new OzAjaxUpdateArgs());
                Assert.Equal(2, _host.SentWithText("job5 text").Count);

                OzGPC_TaskSwitch toggle = new OzGPC_TaskSwitch(task);
                Assert.False(toggle.IsChecked);
                toggle.HostInputValueChange(new OzAjaxUpdateArgs { Value = "true" });
                Assert.True(task.Enabled);
                Assert.Equal(3, saved.Count);
            }
            finally
            {
                OzRepeatedTaskManager.Instance.OnItemUpdated -= onUpdated;
                OzRepeatedTaskManager.Instance.Remove(task);
            }
        }

        [Fact]
        public void Pages_MenuToolbarAndPowers_Build()
        {
            FenreRaScheduler app = FenreRaScheduler.Instance;
            OzGSN root = OzSiteMap.Instance.FindChild("Scheduler");
            Assert.Same(app.AppSitemap, root);
            Assert.Contains(OzUserGroupManager.Instance.GroupAdministrators, root.AllowedUserGroups);
            Assert.Equal(new[] { "/Scheduler/Home", "|", "/Scheduler/Calendar", "/Scheduler/Days", "|", "/Scheduler/Log" }, root.Toolbar.Items);

            List<OzGSN> pages = root.Children.SelectMany(menu => menu.Children).Where(n => n.PageType != null).ToList();
            Assert.Equal(new[] { "Home", "Calendar", "Days", "Preferences", "Log" }, pages.Select(p => p.Name));
            Dictionary<string, object> built = pages.ToDictionary(p => p.Name, p => Activator.CreateInstance(p.PageType));

            Page_Scheduler_Home home = (Page_Scheduler_Home)built["Home"];
            Assert.Equal(new[] { "Repeated task", "One time task" }, home.Tabs.Select(t => t.Header));
            OzGPC_GWF<OzRepeatedTask> grid = Assert.IsType<OzGPC_GWF<OzRepeatedTask>>(home.Tabs[0].Content);
            Assert.Same(OzRepeatedTaskManager.Instance, grid.Grid.Manager);
            Assert.Equal(".ozscrts", grid.Grid.Model.ExportImport.Extension);
            Assert.Equal(".ozscots", ((OzGPC_GWF<OzOneTimeTask>)home.Tabs[1].Content).Grid.Model.ExportImport.Extension);

            Assert.Same(OzCalendarDayManager_TaskScheduler.Instance, ((Page_Scheduler_Calendar)built["Calendar"]).DayManager);
            Assert.Same(OzCalendarDayTypeManager_TaskScheduler.Instance, ((Page_Scheduler_Days)built["Days"]).DayTypeManager);
            Page_Scheduler_Details details = (Page_Scheduler_Details)built["Preferences"];
            details.IndexB(new OzHttpRequestParams());
            Assert.NotNull(details.Content);
            OzGPC_Logviewer viewer = Assert.IsType<OzGPC_Logviewer>(Assert.Single(((Page_Scheduler_Log)built["Log"]).Items));
            Assert.Same(app.SchedulerLogSource, viewer.Source);

            Assert.Equal(new[] { "- Not defined -", "Holiday", "Workday" }, new OzGPC_ComboBoxDay().GetOptions());
            Assert.Equal(new[] { "OzPowerEventLog", "OzPowerFolderList", "OzPowerChat", "OzPowerChat_ForwardOutToNetwork", "OzPowerFriendManagement" }, app.PowerHost.GetPowerNames());
        }

        private static OzOneTimeTask OneTimeTask(string name)
        {
            return OzOneTimeTaskManager.Instance.Select().Query().Find(t => t.Name == name);
        }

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
