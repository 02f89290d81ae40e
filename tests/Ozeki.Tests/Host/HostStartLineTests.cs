/*
 * Types .new lines at the shared host console and checks the single line each one prints.
 */
using Xunit;

namespace Ozeki.Tests.Host
{
    /// <summary>
    /// The host start's typed lines: connections only through the install path, calendar days'
    /// dates.
    /// </summary>
    [Collection("Host")]
    public class HostStartLineTests
    {
        private readonly HostConsole _console;

        public HostStartLineTests(HostFixture host)
        {
            _console = host.Console;
        }

        [Fact]
        public void New_RefusesConnectionTypes()
        {
            int before = OzConnectionManager.Instance.Count;
            // A connection type is refused with a hint to use .install, and the connection count
            // must not change.
            Assert.Equal("OzC_AnySMSUser is a connection type: .install installs it", _console.Type(".new OzC_AnySMSUser").Single());
            Assert.Equal(before, OzConnectionManager.Instance.Count);
        }

        [Fact]
        public void CalendarDay_DateIsADate_StoredAsTheSchedulerComparesIt()
        {
            Assert.StartsWith(".new failed", _console.Type(".new OzCalendarDay Date=banana").Single());
            Assert.Equal("Added 2032.01.05 ()", _console.Type(".new OzCalendarDay Date=2032.1.5").Single());
            // The shared host keeps the added day for later tests, so it is removed again. As the
            // printed line shows, an unpadded month and day are stored zero-padded.
            OzCalendarDayManager_TaskScheduler.Instance.Remove(OzCalendarDayManager_TaskScheduler.Instance.Select().Query().Single(d => d.Day == "2032.01.05"));
        }
    }
}
