/*
 * Drives device drivers only through lines typed at the shared host console, and checks what
 * reaches each board by waiting on the console's printed port lines. Emulated boards are attached
 * with the attach line. Bare boards come from HostConsole.BareBoard, and the test then types their
 * lines as the board by putting the port name in front. The theory runs each PanelActions row
 * against a board opened through Boards.Bare. Every test joins the Host collection and shares one
 * started host, so each uses its own connection names to keep the printed lines apart.
 */
using System.Diagnostics;
using Ozeki.Tests.Host;
using Xunit;

namespace Ozeki.Tests.Devices
{
    /// <summary>
    /// Devices operated through the host start's typed lines: driver lines that read a comma
    /// fraction or throw, colour steps, the command queue freed by answers, and the panels, help
    /// pages and settings forms shown and clicked.
    /// </summary>
    [Collection("Host")]
    public class HostLineTests
    {
        private readonly HostConsole _console;

        public HostLineTests(HostFixture host)
        {
            _console = host.Console;
        }

        /// <summary>
        /// Counts printed lines, not occurrences, so a line holding the text twice counts once.
        /// Every line printed since the host started is searched, so the text must be unique across
        /// the collection.
        /// </summary>
        private int Count(string text)
        {
            return _console.Text.Split('\n').Count(l => l.Contains(text));
        }

        [Fact]
        public void DriverLines_ReadACommaFraction_AndAThrowingDriverIsReportedWhileTheStartGoesOn()
        {
            _console.Type("attach OzServoControllerEmulator LnServo");
            // The board announces its six motors after its welcome.
            Assert.True(SpinWait.SpinUntil(() => ((OzServoController)OzMessageRouter.Instance.Find("LnServo")).Motors.Count == 6, 3000));
            // The comma in 45,5 is read as a decimal separator, so the board is expected to get
            // x=45.50.
            _console.Type("LnServo 45,5");
            _console.WaitFor(" > c=go&x=45.50&");

            _console.Type("attach OzBuzzerControllerEmulator LnThrow");
            // 1e300 overflows while the driver reads it, so the typed line comes back as Error and
            // the failure is logged. The next line to the same driver still reaches the board,
            // with a duration of 1 sent as length=1000.
            List<string> printed = _console.Type("LnThrow 440, 1e300");
            Assert.Contains(printed, l => l.StartsWith("IN ") && l.EndsWith(": Error"));
            Assert.Contains(printed, l => l.StartsWith("LOG ") && l.Contains("LnThrow failed on: 440, 1e300 OverflowException"));
            _console.Type("LnThrow 440, 1");
            _console.WaitFor(" > c=setbuzz&freq=440&length=1000&");
        }

        [Fact]
        public void HexColour_IsOpaque_SoLighterAndDarkerScaleIt()
        {
            _console.Type("attach OzRgbLedControllerEmulator LnLed");
            _console.Type("LnLed 0000FF");
            _console.Type("LnLed lighter");
            _console.Type("LnLed darker");

            // Blue is already full, so lighter sends 255 again, which is why 255 is counted twice.
            // Only darker lowers it, to 229.
            _console.WaitFor(" > c=setrgbled&red=0&green=0&blue=229&");
            Assert.Equal(2, Count(" > c=setrgbled&red=0&green=0&blue=255&"));
        }

        [Fact]
        public void CommandQueue_IsFreedByTheCommandsAnswer_AndAnAcknowledgementHoldsNothing()
        {
            string port = _console.BareBoard("c=welcome&id=LnIr01&type=OzIRTransceiver&pos=1&name=LnIr&t=0",
                "c=welcome&id=LnRot1&type=OzRotaryController&pos=2&name=LnRot&t=0");
            // The bare board's rotary event gets the host's acknowledgement. The last assertion
            // shows that the host never waited for an answer to that acknowledgement.
            _console.Type(port + " c=rotarychange&button=1&left=0&right=0&id=LnRot1&t=3");
            _console.WaitFor(" > c=rotarychange_resp&button=1&left=0&right=0&id=LnRot1&");

            Stopwatch watch = Stopwatch.StartNew();
            _console.Type("LnIr .SendKeyCode samsung 0x1");
            string sent = _console.WaitFor(" > c=send&type=samsung&value=0x1&id=LnIr01&");
            _console.Type("LnIr .SendKeyCode samsung 0x2");
            // The reply copies the trailing t= field of the printed command so it matches the
            // outstanding command. 0x2 was typed while 0x1 was unanswered, and it goes out only
            // after this reply.
            _console.Type(port + " c=send_resp&type=samsung&value=0x1&id=LnIr01&" + sent.Substring(sent.LastIndexOf("t=")));
            _console.WaitFor(" > c=send&type=samsung&value=0x2&id=LnIr01&");

            Assert.True(watch.ElapsedMilliseconds < 1500, "the port waited for the timeout: " + watch.ElapsedMilliseconds + " ms");
            Assert.DoesNotContain("No answer to: c=rotarychange_resp", _console.Text);
        }

        [Fact]
        public void PanelHelpPageAndSettingsForm_ShowTheirControls_ClickedControlsSendTheirCommands()
        {
            _console.Type("attach OzBuzzerControllerEmulator LnPanel");
            List<string> panel = _console.Type("LnPanel .HostInitGUI");
            Assert.Equal(new[] { "LnPanel.HostInitGUI:", "panel of Buzzer (LnPanel)", "  Frequency (Hz): ", "  [1] input freq = 300", "  Duration (ms): ",
                "  [2] input duration = 1000", "  [3] button Play", "  [4] button Melody" }, panel.Take(8));
            Assert.Contains("  [1] input freq = 523", _console.Type(".set 1 523"));
            _console.Type(".click 3");
            _console.WaitFor(" > c=setbuzz&freq=523&length=1000&");

            List<string> help = _console.Type("LnPanel .GetHelpGPC");
            Assert.Contains("  board ArduinoMega: sketches ArduinoMega2560.OzBuzzerControllerTest.ino; wiring Buzzer_Mega.png; libraries OzIDManager.h, OzBuzzerController.h; parts Arduino Mega 2560, Buzzer, Resistor 100Ω", help);
            Assert.Contains("  command Set Buzz command: c=setbuzz&freq=300&length=1000&id=A47vvH&t=0", help);

            string port = _console.BareBoard("c=welcome&id=LnRgb1&type=OzRgbSensor&pos=1&name=LnRgb&t=0");
            List<string> form = _console.Type(".form LnRgb");
            Assert.Contains(form, l => l.Trim() == "dialog RGB Sensor Calibration (hidden)");
            Assert.Equal(9, form.Count(l => l.Contains(" limit/") && l.EndsWith(") = 0")));
            // HostConsole.Control takes the number in front of the control text on the last
            // printed line holding it, so the click follows whatever numbering the form printed.
            _console.Type(".click " + HostConsole.Control(form, "button Calibrate", "button Calibrate"));
            List<string> shown = _console.Type(".show");
            Assert.Contains(shown, l => l.Trim() == "dialog RGB Sensor Calibration");
            _console.Type(".click " + HostConsole.Control(shown, "button Measure Black", "button Measure Black"));
            _console.WaitFor(" > c=getvalue&id=LnRgb1&");

            // The reading answers the measurement: the port is free and the second click is taken at once.
            _console.Type(port + " c=getvalue_resp&r=100&g=110&b=120&id=LnRgb1&t=0");
            _console.Type(".click " + HostConsole.Control(_console.Type(".show"), "button Measure White", "button Measure White"));
            // t=1 marks this as the board's next command, taken at once because the reading freed
            // the port.
            _console.WaitFor(" > c=getvalue&id=LnRgb1&t=1");
        }

        /// <summary>
        /// Each row gives a driver type, the lines typed at its panel, and the command prefixes its
        /// board must receive in order. The IR and RF24 rows also click with an empty input, which
        /// is expected to send nothing, so they list fewer commands than clicks.
        /// </summary>
        public static IEnumerable<object[]> PanelActions()
        {
            yield return Row("OzAnalogSensor", new[] { ".click 1" }, "c=getvalue");
            yield return Row("OzTemperatureController", new[] { ".set 2 50", ".click 3", ".set 1 60", ".set 4 off" },
                "c=setheaterinfo&interval=2000&state=1", "c=settemp&temp=50", "c=settemp&temp=60", "c=setheaterinfo&interval=2000&state=0");
            yield return Row("OzGyroscopeSensor", new[] { ".click 2", "{port} c=auto_conf_resp&sample_size=1000&id=Act001&t=3", ".set 3 Eight", ".set 4 FiveHundred", ".set 5 One", ".click 6", ".click 7" },
                "c=auto_conf&sample_size=1000", "c=set&acc_range=8&gyro_range=500&clk_source=1", "c=getvalue");
            yield return Row("OzIRTransceiver", new[] { ".set 1 sony_0xa90", ".click 2", ".set 1 0xf53b340c", ".click 2", ".set 1", ".click 2" },
                "c=send&type=sony&value=0xa90", "c=send&type=&value=0xf53b340c");
            yield return Row("OzRF24Transceiver", new[] { ".click 2", ".set 1 Hello world!", ".click 2" }, "c=send&text=Hello world!");
        }

        private static object[] Row(string type, string[] typed, params string[] sent)
        {
            return new object[] { type, typed, sent };
        }

        [Theory]
        [MemberData(nameof(PanelActions))]
        public void PanelControls_ClickedAndChangedFromTheStart_SendTheirDriversCommands(string type, string[] typed, string[] sent)
        {
            // The welcome makes the bare board announce a driver of the row's type named Act plus
            // the type, which is the name the typed panel line addresses.
            var device = Boards.Bare<OzC_DeviceSerial>("c=welcome&id=Act001&type=" + type + "&pos=1&name=Act" + type + "&t=0", out var board);
            _console.Type("Act" + type + " .HostInitGUI");

            foreach (string line in typed)
            {
                // "{port}" types a line as the board.
                _console.Type(line.Replace("{port}", board.Manager.PortName));
            }

            Assert.Equal(sent, board.SentTo(device, sent.Length));
            // Once the expected commands have arrived, a short pause lets any extra command reach
            // the port before the count is checked.
            Thread.Sleep(150);
            Assert.Equal(sent.Length, board.Sent.Count);
        }
    }
}
