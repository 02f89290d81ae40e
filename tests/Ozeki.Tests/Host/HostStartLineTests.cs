using Xunit;

namespace Ozeki.Tests.Host
{
    /// <summary>
    /// The host start's typed lines as a new user tries them: connections only through the install
    /// path, taken names refused, names with spaces, calendar dates, the serial queue's transaction
    /// numbers, panel values and forms, and attach waiting for the board.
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
            Assert.Equal("OzC_AnySMSUser is a connection type: .install installs it", _console.Type(".new OzC_AnySMSUser").Single());
            Assert.Equal(before, OzConnectionManager.Instance.Count);
        }

        [Fact]
        public void InstallAndRename_RefuseTakenOrEmptyNames()
        {
            Assert.Equal("Installed stBob@localhost (stBob@localhost)", _console.Type(".install OzUser stBob localhost").Single());
            Assert.StartsWith(".install failed", _console.Type(".install OzUser stBob localhost").Single());
            Assert.StartsWith("Refused", _console.Type(".rename stBob@localhost admin@localhost").Single());
            Assert.StartsWith("Refused", _console.Type(".rename stBob@localhost").Single());
            Assert.Equal("stBob@localhost", OzMessageRouter.Instance.Find("stBob@localhost").Name);

            _console.Type(".remove stBob@localhost");
            Assert.Null(OzMessageRouter.Instance.Find("stBob@localhost"));
        }

        [Fact]
        public void TypedLines_FindTheLongestConnectionNameTheyStartWith()
        {
            Assert.NotNull(_console.Runner.Deliver("SMS Gateway hello"));
            Assert.Contains(_console.Type(".queue SMS Gateway"), l => l.StartsWith("message queue"));
        }

        [Fact]
        public void CalendarDay_DateIsADate_StoredAsTheSchedulerComparesIt()
        {
            Assert.StartsWith(".new failed", _console.Type(".new OzCalendarDay Date=banana").Single());
            Assert.Equal("Added 2032.01.05 ()", _console.Type(".new OzCalendarDay Date=2032.1.5").Single());
            OzCalendarDayManager_TaskScheduler.Instance.Remove(OzCalendarDayManager_TaskScheduler.Instance.Select().Query().Single(d => d.Day == "2032.01.05"));
        }

        [Fact]
        public void SerialQueue_AnswerCarryingAnotherTransactionNumber_DoesNotFreeTheCommand()
        {
            string port = _console.BareBoard("c=welcome&id=StIr01&type=OzIRTransceiver&pos=1&name=StIr&t=0");
            _console.Type("StIr .SendKeyCode sony 0x1");
            string sent = _console.WaitFor(" > c=send&type=sony&value=0x1&id=StIr01&t=");
            int t = int.Parse(sent.Substring(sent.LastIndexOf("&t=") + 3));
            _console.Type("StIr .SendKeyCode sony 0x2");

            _console.Type(port + " c=send_resp&type=sony&value=0x1&id=StIr01&t=" + (t + 100));
            Assert.DoesNotContain("value=0x2&id=StIr01", _console.Text);
            _console.Type(port + " c=send_resp&type=sony&value=0x1&id=StIr01&t=" + t);
            _console.WaitFor(" > c=send&type=sony&value=0x2&id=StIr01&");
        }

        [Fact]
        public void PanelSet_RefusesWhatTheControlCantHold_AndAFormListsEachConfigFieldOnce()
        {
            _console.Type("attach OzRgbLedControllerEmulator StLed");
            List<string> panel = _console.Type("StLed .HostInitGUI");
            foreach (string[] refused in new[] { new[] { "number luminance", "250" }, new[] { "number red", "300" }, new[] { "colour color", "300,1,1" } })
            {
                int control = HostConsole.Control(panel, refused[0], refused[0]);
                List<string> shown = _console.Type(".set " + control + " " + refused[1]);
                Assert.StartsWith("[" + control + "] refused", shown[0]);
                Assert.Equal(panel.Single(l => l.Contains(refused[0])), shown.Single(l => l.Contains(refused[0])));
            }

            _console.Type("attach OzServoControllerEmulator StServo");
            Assert.Single(_console.Type(".form StServo"), l => l.Contains("(DefaultPosition)"));
        }

        [Fact]
        public void Attach_ReturnsWhenTheBoardsLinesAreHandled()
        {
            _console.Type("attach OzServoControllerEmulator StServo8");
            // The board announces its six motors right after its welcome.
            Assert.Equal(6, ((OzServoController)OzMessageRouter.Instance.Find("StServo8")).Motors.Count);
        }
    }
}
