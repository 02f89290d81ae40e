/*
 * Checks how a repeated task chooses whether, and at which minute, to send inside a time window.
 * Each test registers tasks with the shared OzRepeatedTaskManager through NewTask and runs Execute
 * over a window. It then reads the host fixture's sent messages by their text and checks
 * LastExecutionTime. Every task is removed again in a finally block so later tests do not see it.
 * The "Host" collection runs these tests one after another on one HostFixture, so each test picks
 * message texts no other test uses.
 */
using Ozeki.Tests.Host;
using Xunit;

namespace Ozeki.Tests.Scheduler
{
    /// <summary>
    /// The rules a repeated task is sent by: its lists, the calendar days and the minute window.
    /// The window is Tuesday 2031.03.04 10:00 to 10:05 (end excluded).
    /// </summary>
    [Collection("Host")]
    public class SchedulerRuleTests
    {
        /// <summary>
        /// The test day is a Tuesday, and the window holds the minutes 10:00 to 10:04.
        /// </summary>
        private static readonly DateTime From = new DateTime(2031, 3, 4, 10, 0, 0);
        private static readonly DateTime To = new DateTime(2031, 3, 4, 10, 5, 0);

        /// <summary>
        /// The fixture from the "Host" collection; SentWithText returns the messages it captured
        /// with a given text.
        /// </summary>
        private readonly HostFixture _host;

        public SchedulerRuleTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>
        /// A repeated task as its web form creates it: every list set, an unchecked list empty.
        /// </summary>
        internal static OzRepeatedTask NewTask(string name, string text, string[] minutes = null, string[] hours = null, string[] dayOfMonth = null, string[] months = null, string[] dayOfWeek = null)
        {
            // A null list becomes an empty OzStringList, which the first theory row shows matches
            // every value: with all lists empty the task sends at 10:00.
            OzRepeatedTask task = new OzRepeatedTask
            {
                Name = name,
                ToConnection = "SMS",
                MessageText = text,
                Minutes = new OzStringList(minutes ?? new string[0]),
                Hours = new OzStringList(hours ?? new string[0]),
                DayOfMonth = new OzStringList(dayOfMonth ?? new string[0]),
                Months = new OzStringList(months ?? new string[0]),
                DayOfWeek = new OzStringList(dayOfWeek ?? new string[0]),
            };
            // Add must succeed; the caller owns the task from here and has to remove it.
            Assert.True(OzRepeatedTaskManager.Instance.Add(task));
            return task;
        }

        /// <summary>
        /// Each row gives the five lists as comma-separated text and the expected send time, where
        /// null means no send. In row two every list matches the date, and minute 3 is the first
        /// allowed minute in the window, so the send is at 10:03 and not also at 10:04. Month "03"
        /// is expected not to match month 3, so list values are not read as numbers there.
        /// </summary>
        [Theory]
        [InlineData(null, null, null, null, null, "10:00")]
        [InlineData("3,4", "10", "4", "3", "Tuesday", "10:03")]
        [InlineData(null, "11", null, null, null, null)]
        [InlineData(null, null, "5", null, null, null)]
        [InlineData(null, null, null, "03", null, null)]
        [InlineData(null, null, null, null, "Monday,Wednesday", null)]
        public void Lists_MatchWhenEmptyOrHoldingTheValue(string minutes, string hours, string dayOfMonth, string months, string dayOfWeek, string sentAt)
        {
            // The Guid keeps the text unique per row, so the count holds only this row's sends.
            string text = "lists " + Guid.NewGuid();
            OzRepeatedTask task = NewTask(text, text, Split(minutes), Split(hours), Split(dayOfMonth), Split(months), Split(dayOfWeek));
            try
            {
                task.Execute(From, To);

                // Without a send, LastExecutionTime keeps its "Not yet executed." text; after one
                // it is the minute sent, as "yyyy.MM.dd HH:mm".
                Assert.Equal(sentAt == null ? 0 : 1, _host.SentWithText(text).Count);
                Assert.Equal(sentAt == null ? "Not yet executed." : "2031.03.04 " + sentAt, task.LastExecutionTime);
            }
            finally
            {
                // The manager is a singleton, so a task left in it would stay for other tests even
                // after a failed assertion.
                OzRepeatedTaskManager.Instance.Remove(task);
            }
        }

        [Fact]
        public void ExcludeDayStopsEverySend_IncludeDaySkipsTheDayFiltersButNeedsHourAndMinute_DisabledIsSkipped()
        {
            // First throws if no day type has that name, so the host must already have "Holiday"
            // and "Workday".
            OzCalendarDayType holiday = DayType("Holiday");
            OzCalendarDayType workday = DayType("Workday");
            // The test date carries both types at once, so one task can be excluded and included
            // on the same day.
            OzCalendarDay day = new OzCalendarDay { Day = "2031.03.04", DayType = new List<string> { holiday.ID, workday.ID } };
            Assert.True(OzCalendarDayManager_TaskScheduler.Instance.Add(day));
            // The day looks its types up through the same singleton type manager that DayType read
            // from.
            Assert.Same(OzCalendarDayTypeManager_TaskScheduler.Instance, day.DayTypeManager);

            // This task is both excluded and included on the day; the empty result shows the
            // exclusion wins.
            OzRepeatedTask excluded = NewTask("excluded", "excluded text");
            excluded.ExcludeDay = holiday;
            excluded.IncludeDay = workday;
            // Monday does not match the Tuesday, yet the send comes at 10:01, so an include day
            // passes over the day filters while the minute list still picks the minute.
            OzRepeatedTask included = NewTask("included", "included text", minutes: new[] { "1" }, dayOfWeek: new[] { "Monday" });
            included.IncludeDay = workday;
            // Hour 9 is outside the window, so the include day does not lead to a send here.
            OzRepeatedTask wrongHour = NewTask("wronghour", "wronghour text", hours: new[] { "9" }, dayOfWeek: new[] { "Monday" });
            wrongHour.IncludeDay = workday;
            // Its empty lists would match 10:00; only Enabled = false keeps it from sending.
            OzRepeatedTask disabled = NewTask("disabled", "disabled text");
            disabled.Enabled = false;
            try
            {
                foreach (OzRepeatedTask task in new[] { excluded, included, wrongHour, disabled })
                {
                    task.Execute(From, To);
                }

                Assert.Empty(_host.SentWithText("excluded text"));
                Assert.Equal("2031.03.04 10:01", included.LastExecutionTime);
                Assert.Single(_host.SentWithText("included text"));
                Assert.Empty(_host.SentWithText("wronghour text"));
                Assert.Empty(_host.SentWithText("disabled text"));

                // The exclusion is by date: the next day the same task is sent.
                excluded.Execute(From.AddDays(1), To.AddDays(1));
                // 2031.03.05 has no calendar entry, so the empty lists match and the excluded task
                // sends once.
                Assert.Single(_host.SentWithText("excluded text"));
            }
            finally
            {
                foreach (OzRepeatedTask task in new[] { excluded, included, wrongHour, disabled })
                {
                    OzRepeatedTaskManager.Instance.Remove(task);
                }
                // Removing the day keeps its Holiday type from holding back tasks in later tests.
                OzCalendarDayManager_TaskScheduler.Instance.Remove(day);
            }
        }

        [Fact]
        public void MinuteWindow_EndIsExcluded_OneSendPerCall_NoSecondSendInTheSameMinute()
        {
            // Minutes 0 and 1 lie inside the window and 5 is its excluded end.
            OzRepeatedTask task = NewTask("window", "window text", minutes: new[] { "0", "1", "5" });
            try
            {
                // 10:00 to 10:02 holds minutes 0 and 1, but only 10:00 is sent, since one call
                // sends at most once.
                task.Execute(From, From.AddMinutes(2));
                Assert.Single(_host.SentWithText("window text"));
                Assert.Equal("2031.03.04 10:00", task.LastExecutionTime);

                // The window starts at the minute already sent: the scan stops there.
                task.Execute(From, From.AddMinutes(2));
                Assert.Single(_host.SentWithText("window text"));

                // 10:01 is not yet sent, so this call sends it as the second message.
                task.Execute(From.AddMinutes(1), To);
                Assert.Equal(2, _host.SentWithText("window text").Count);
                Assert.Equal("2031.03.04 10:01", task.LastExecutionTime);

                // 10:05 is the end of the window, so it is not part of it.
                task.Execute(From.AddMinutes(2), To);
                // The window 10:02 to 10:05 holds minutes 2 to 4, none of them listed, so the
                // count stays at two.
                Assert.Equal(2, _host.SentWithText("window text").Count);
            }
            finally
            {
                OzRepeatedTaskManager.Instance.Remove(task);
            }
        }

        private static OzCalendarDayType DayType(string name)
        {
            return OzCalendarDayTypeManager_TaskScheduler.Instance.Select().Where(t => t.Name == name).First();
        }

        private static string[] Split(string values)
        {
            // Null stays null, so NewTask makes an empty list of it; "3,4" gives "3" and "4", with
            // no trimming.
            return values == null ? null : values.Split(',');
        }
    }
}
