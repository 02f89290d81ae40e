/*
 * Tests each device driver end to end. DeviceBoard.Attach joins an emulator to its driver over a
 * virtual port, DeviceBoard.Say delivers typed text as the console would, and each test then waits
 * on recorded port lines or on driver events before asserting. Sent lines are compared after Strip
 * removes the "&t=" counter, and in most tests after the device's "&id=" is removed too. Event
 * handlers fill concurrent queues or bump counters with Interlocked, since the waiting test thread
 * reads them. board.Wait re-checks its condition after each recorded line or every 50 ms, and
 * fails after three seconds.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Xunit;

namespace Ozeki.Tests.Devices
{
    /// <summary>
    /// One test per device job: the driver the welcome picks, driven by typed messages (or by its test
    /// panel's method calls), answered by its emulator over the virtual serial port.
    /// </summary>
    public class DeviceJobTests
    {
        /// <summary>
        /// Only "&amp;t=" and its digits go; the id stays, so callers that don't want it remove
        /// "&amp;id=..." themselves.
        /// </summary>
        private static string Strip(string line) => Regex.Replace(line, "&t=\\d+", "");

        [Fact]
        public void LoaderSensors_RegistersItsTwentyDriverTypes()
        {
            // This test touches no DeviceBoard, so nothing else here guarantees the registration
            // has run; calling it directly keeps the count from depending on test order.
            new Loader_Sensors().CreateFeatures(null);
            // Filtering by assembly keeps driver types registered from other assemblies out of the
            // count.
            var ours = OzTypeSelector_Reg<OzC_DeviceSerial>.GetRegisteredTypes().Where(t => t.Assembly == typeof(Loader_Sensors).Assembly).ToList();
            Assert.Equal(20, ours.Count);
            Assert.Contains(typeof(OzBuzzerController), ours);
            Assert.Contains(typeof(Oz433MhzTransceiver), ours);
            Assert.DoesNotContain(typeof(OzIDManager), ours);
        }

        [Fact]
        public void Buzzer_PlaysTypedTonesAndReportsThem()
        {
            var board = DeviceBoard.Attach(new OzBuzzerControllerEmulator { ID = "Bz0001" });
            var buzzer = board.Device<OzBuzzerController>();
            var tones = new ConcurrentQueue<TonePlayedEventArgs>();
            buzzer.OnTonePlayed += (s, e) => tones.Enqueue(e);

            // The text is a frequency and a length in seconds: 1.5 s goes out as length=1500.
            // "off" goes out with frequency and length both 0.
            DeviceBoard.Say(buzzer, "440, 1.5");
            DeviceBoard.Say(buzzer, "off");
            // Both OnTonePlayed events are awaited before board.Sent and the queue are read.
            board.Wait(() => tones.Count == 2, "two tones");

            Assert.Equal(new[] { "c=setbuzz&freq=440&length=1500&id=Bz0001", "c=setbuzz&freq=0&length=0&id=Bz0001" }, board.Sent.Select(Strip));
            Assert.Equal(new[] { 440, 0 }, tones.Select(t => t.Frequency));
            Assert.Equal(1500, tones.First().Duration);
        }

        [Fact]
        public void SwitchAndRgbLed_SwitchAndColourCommandsAreAnswered()
        {
            var switchBoard = DeviceBoard.Attach(new OzSwitchControllerEmulator());
            var sw = switchBoard.Device<OzSwitchController>();
            // "on" sends state=1, and "50%" sends pwm=127, half of 255 with the .5 dropped.
            Assert.Equal(OzProcResult.Processed, DeviceBoard.Say(sw, "on"));
            DeviceBoard.Say(sw, "50%");
            // The assertion then expects the third received line to be the answer carrying
            // pwm=127.
            switchBoard.WaitReceived(3);
            Assert.Equal(new[] { "c=setswitch&state=1", "c=setswitch&pwm=127" }, switchBoard.Sent.Select(l => Strip(l).Replace("&id=" + sw.ID, "")));
            Assert.StartsWith("c=setswitch_resp&t=1&id=" + sw.ID + "&pwm=127", switchBoard.Received[2]);

            var ledBoard = DeviceBoard.Attach(new OzRgbLedControllerEmulator());
            var led = ledBoard.Device<OzRgbLedController>();
            // The expected lines show "red" setting 255, "darker" lowering it to 229, and
            // "lighter" raising it back to 255.
            DeviceBoard.Say(led, "0, 128, 255");
            DeviceBoard.Say(led, "red");
            DeviceBoard.Say(led, "darker");
            DeviceBoard.Say(led, "lighter");
            var sent = ledBoard.WaitSent(4).Select(l => Strip(l).Replace("&id=" + led.ID, "")).ToList();
            Assert.Equal(new[]
            {
                "c=setrgbled&red=0&green=128&blue=255",
                "c=setrgbled&red=255&green=0&blue=0",
                "c=setrgbled&red=229&green=0&blue=0",
                "c=setrgbled&red=255&green=0&blue=0",
            }, sent);
            // Waiting for five received lines lets the answer to the last colour arrive before the
            // replies are searched.
            ledBoard.WaitReceived(5);
            Assert.Contains(ledBoard.Received, l => l.StartsWith("c=setrgbled_resp") && l.Contains("red=255&green=0&blue=0"));
        }

        [Fact]
        public void Servo_RegistersAnnouncedMotorsAndMovesThem()
        {
            var board = DeviceBoard.Attach(new OzServoControllerEmulator());
            var servo = board.Device<OzServoController>();
            // All six announced motors must be registered before "90" is typed. A single number
            // moves every motor: x in one go line, y to c in a second.
            board.Wait(() => servo.Motors.Count == 6, "six motors");

            var answered = 0;
            servo.OnDataReceived += (s, e) => Interlocked.Increment(ref answered);
            DeviceBoard.Say(servo, "90");
            // Both answers are awaited before the next message, so the four sent lines come in a
            // known order.
            board.Wait(() => answered == 2, "both go commands answered");
            DeviceBoard.Say(servo, "10;20");
            var sent = board.WaitSent(4).Select(l => Strip(l).Replace("&id=" + servo.ID, "")).ToList();

            Assert.Equal(new[] { "c=go&x=90.00", "c=go&y=90.00&z=90.00&a=90.00&b=90.00&c=90.00", "c=go&x=10.00", "c=go&y=20.00" }, sent);
            Assert.Equal(20, servo.Motors["y"].CurrentAngle.Value);
            Assert.Equal(90, servo.Motors["c"].CurrentAngle.Value);
        }

        [Fact]
        public void Stepper_TypedCommandsGoOutAndCompletionsReachTheEngine()
        {
            var board = DeviceBoard.Attach(new OzStepperMotorMultiControllerEmulator());
            var stepper = board.Device<OzStepperMotorMultiController>();
            var engine = DeviceBoard.EngineOutput(stepper);
            var completed = new ConcurrentQueue<StepMRespEventArgs>();
            var enabled = new ConcurrentQueue<EnableMotorsRespEventArgs>();
            stepper.OnStepsCompleted += (s, e) => completed.Enqueue(e);
            stepper.OnMotorsEnabled += (s, e) => enabled.Enqueue(e);

            // Raw protocol lines are passed through as typed. "c=disable&x=0&y=0" is expected to
            // leave as "c=enable&x=0&y=0".
            DeviceBoard.Say(stepper, "c=go&x=10&y=-5&spd=100");
            DeviceBoard.Say(stepper, "c=enable&x=1");
            DeviceBoard.Say(stepper, "c=disable&x=0&y=0");
            DeviceBoard.Say(stepper, "c=watchendstop&axis=x&end=min&state=1");
            DeviceBoard.Say(stepper, "c=goinf&x=100");
            // A stop returns OK, where the other tests expect Processed.
            Assert.Equal(OzProcResult.OK, DeviceBoard.Say(stepper, "c=stop"));
            board.WaitReceived(7);
            // Two completions are expected, and the first carries the -5 steps of the y axis.
            board.Wait(() => completed.Count == 2, "two go completions");

            var sent = board.Sent.Select(l => Strip(l).Replace("&id=" + stepper.ID, "")).ToList();
            Assert.Equal("c=go&x=10&y=-5&spd=100", sent[0]);
            Assert.Contains("c=enable&x=0&y=0", sent);
            Assert.Contains("c=watchendstop&axis=x&end=min&state=1", sent);
            Assert.Contains("c=stop", sent);
            Assert.Equal(-5, completed.First().CompletedSteps[Axs.Name.Y]);
            Assert.Equal(2, enabled.Count);
            Assert.Equal(0, enabled.Last().Status.x);
            // The engine list is filled under its own lock from the router's event, so it is read
            // under that same lock.
            board.Wait(() => { lock (engine) { return engine.Count == 2; } }, "engine messages");
            Assert.Equal("c=gocomplete&x=10&y=-5", engine[0]);
        }

        [Fact]
        public void Lcd_TextBlinkBacklightCursorAndDisplayAreAnswered()
        {
            var board = DeviceBoard.Attach(new OzLcdControllerEmulator());
            var lcd = board.Device<OzLcdController>();
            var events = new ConcurrentQueue<string>();
            lcd.OnDisplayCleared += (s, e) => events.Enqueue("cleared");
            lcd.OnReturnedHome += (s, e) => events.Enqueue("home");
            lcd.OnBlinkChanged += (s, e) => events.Enqueue("blink " + e.State);
            lcd.OnBacklightChanged += (s, e) => events.Enqueue("backlight " + e.Luminance);
            lcd.OnCursorChanged += (s, e) => events.Enqueue("cursor " + e.State);
            lcd.OnDisplayChanged += (s, e) => events.Enqueue("display " + e.State);

            // Typed text is expected to clear the display and return home before the write, so the
            // write is the third sent line. Typed "!" commands and direct method calls are mixed
            // here.
            DeviceBoard.Say(lcd, "Hello");
            DeviceBoard.Say(lcd, "!blinkon");
            DeviceBoard.Say(lcd, "!backlighton");
            lcd.CursorOn();
            lcd.DisplayOff();
            board.Wait(() => events.Count == 6, "six LCD events");

            Assert.Equal(new[] { "cleared", "home", "blink True", "backlight 100", "cursor True", "display False" }, events);
            Assert.Equal("c=write&word=Hello&id=" + lcd.ID, Strip(board.Sent[2]));
        }

        [Fact]
        public void Lcd_FullWidthLineWrapsTheCursorAndLinesGoToTheirOwnRows()
        {
            var board = DeviceBoard.Attach(new OzLcdControllerEmulator());
            var lcd = board.Device<OzLcdController>();
            var displayed = 0;
            lcd.OnWordDisplayed += (s, e) => Interlocked.Increment(ref displayed);
            // The board reports a 16-character word written at column 16. The driver is expected
            // to set its cursor to (2, 1), and the next write goes out with no setposition before
            // it.
            board.BoardSays("c=write_resp&row=0&column=16&word=0123456789ABCDEF&id=" + lcd.ID);
            board.Wait(() => displayed == 1, "the write reply");
            Assert.Equal((2, 1), (lcd.CursorRowPosition, lcd.CursorColumnPosition));
            lcd.Write("x");
            Assert.Equal("c=write&word=x&id=" + lcd.ID, Strip(board.WaitSent(1)[0]));

            // The size is awaited so that the following text is laid out over four rows.
            board.BoardSays("c=displaysize&row=4&column=20&id=" + lcd.ID);
            board.Wait(() => lcd.RowCount == 4, "the display size");
            // The C# text holds literal backslash-r-backslash-n pairs, which the driver is
            // expected to treat as line breaks. In the expected lines each line after the first
            // gets a setposition to the next row, column 0.
            DeviceBoard.Say(lcd, "one\\r\\ntwo\\r\\nthree");
            // Skip(1) drops the earlier "x" write, leaving seven lines after it.
            var sent = board.WaitSent(8).Skip(1).Select(l => Strip(l).Replace("&id=" + lcd.ID, "")).ToList();
            Assert.Equal(new[] { "c=cleardisplay", "c=returnhome", "c=write&word=one", "c=setposition&row=1&column=0", "c=write&word=two", "c=setposition&row=2&column=0", "c=write&word=three" }, sent);
        }

        [Fact]
        public void IdManager_GetsSetsAndClearsTheIdOfADeviceOnItsBoard()
        {
            var idm = new OzIDManagerEmulator();
            var board = DeviceBoard.Attach(idm);
            var manager = board.Device<OzIDManager>();
            // The ID manager's driver is named after the port it sits on.
            Assert.Equal(board.Manager.PortName + "_IDManager", manager.Name);
            var buzzerEmulator = new OzBuzzerControllerEmulator();
            // The buzzer emulator is placed behind the ID manager. Its driver must appear and sit
            // at position 0 before any ID command is sent.
            idm.ConnectToIDManager(buzzerEmulator);
            var buzzer = board.Device<OzBuzzerController>();
            board.Wait(() => manager.Devices.ContainsKey(0), "the buzzer at position 0");
            var answers = new ConcurrentQueue<IdResponseEventArgs>();
            manager.OnIdResponseReceived += (s, e) => answers.Enqueue(e);

            manager.GetId(0);
            // GetId answers with the emulator's own ID, and SetId renames the buzzer's driver to
            // "NEWID1".
            manager.SetId(0, "NEWID1");
            board.Wait(() => answers.Count == 2, "get and set answers");
            Assert.Equal(buzzerEmulator.ID, answers.First().Id);
            Assert.Equal("NEWID1", buzzer.ID);

            var tones = 0;
            buzzer.OnTonePlayed += (s, e) => Interlocked.Increment(ref tones);
            // The tone must come back under the new ID, which shows the driver and board agree on
            // it.
            buzzer.PlayTone(300, 10);
            board.Wait(() => tones == 1, "a tone under the new ID");

            manager.ClearId(buzzer);
            board.Wait(() => answers.Count == 3, "clear answer");
            // After ClearId the driver's ID is the empty string.
            Assert.Equal("", buzzer.ID);
        }

        [Fact]
        public void Eeprom_PanelCommandsFromTheHostStartAreAnswered()
        {
            var board = DeviceBoard.Attach(new OzEEPROMControllerEmulator());
            var eeprom = board.Device<OzEEPROMController>();
            var events = new ConcurrentQueue<string>();
            eeprom.OnInfo += (s, e) => events.Enqueue($"info {e.NumBlocks} {e.Size} {e.FreeSpace}");
            eeprom.OnListCount += (s, e) => events.Enqueue("count " + e.Count);
            eeprom.OnListBlock += (s, e) => events.Enqueue($"block {e.Start} {e.Size}");
            eeprom.OnReadResp += (s, e) => events.Enqueue($"read {e.Index} {e.Data} {e.Offset}");
            eeprom.OnWriteResp += (s, e) => events.Enqueue($"write {e.Index} {e.Data} {e.Offset}");
            eeprom.OnAlloc += (s, e) => events.Enqueue($"alloc {e.Devnum} {e.Amount} {e.Is_device}");
            eeprom.OnDealloc += (s, e) => events.Enqueue($"dealloc {e.Devnum}");
            var output = new StringWriter();

            // Each command goes through OzDeviceHost.HandleLine as "<device name> .<command>
            // args", as typed at the host console, and each must be accepted.
            foreach (var line in new[] { ".GetInfo", ".ListBlocks", ".Read 0 int 0", ".Write 1 string 235 1", ".Allocate 5 100 1", ".Deallocate 2", ".Format", ".GetInfo" })
            {
                Assert.True(OzDeviceHost.HandleLine(eeprom.Name + " " + line, output));
            }
            board.Wait(() => events.Count == 11, "eleven EEPROM events");

            Assert.Equal(board.Manager.PortName + "_EEPROM", eeprom.Name);
            Assert.Equal(new[]
            {
                "info 4 2400 1050", "count 4", "block 0 240", "block 240 640", "block 880 360", "block 1240 110",
                "read 0 974 0", "write 1 235 1", "alloc 5 100 True", "dealloc 2", "info 0 2400 2400",
            }, events);
            Assert.Contains("c=format_resp", board.Received.Last(l => l.Contains("format")));
        }

        [Fact]
        public void Eeprom_DocumentedBlockAndDeallocateLinesRaiseTheirEvents()
        {
            // On a bare board the test writes raw lines itself; the welcome's type picks the
            // driver.
            var board = DeviceBoard.AttachBare();
            board.BoardSays("c=welcome&id=EEPROM&type=OzEEPROMController&pos=0&t=1");
            var eeprom = board.Device<OzEEPROMController>();
            var events = new ConcurrentQueue<string>();
            eeprom.OnListBlock += (s, e) => events.Enqueue($"block {e.Start} {e.Size}");
            eeprom.OnDealloc += (s, e) => events.Enqueue($"dealloc {e.Devnum}");

            // block_start and block_size become the event's Start and Size. The deallocate reply's
            // blockindex becomes Devnum.
            board.BoardSays("c=list&block_start=4089&block_size=7&block_is_dev=1&block_devnum=1&block_index=0&id=EEPROM&t=2");
            board.BoardSays("c=deallocate_resp&blockindex=3&id=EEPROM&t=6");
            board.Wait(() => events.Count == 2, "the block and the deallocation");

            Assert.Equal(new[] { "block 4089 7", "dealloc 3" }, events);
        }

        [Fact]
        public void Transceiver433_SendsIdsAndRejectsOtherText()
        {
            var board = DeviceBoard.Attach(new Oz433MhzTransceiverEmulator());
            var rf = board.Device<Oz433MhzTransceiver>();

            // A value shaped like "01_40_90552354117" is sent and returns Enough. Other text
            // returns Error, and Single() checks that it put nothing on the port.
            Assert.Equal(OzProcResult.Enough, DeviceBoard.Say(rf, "01_40_90552354117"));
            Assert.Equal(OzProcResult.Error, DeviceBoard.Say(rf, "hello"));
            // The second received line is the answer to the sendid command.
            var reply = board.WaitReceived(2)[1];

            Assert.Equal("c=sendid&value=01_40_90552354117&id=" + rf.ID, Strip(board.Sent.Single()));
            Assert.StartsWith("c=sendid_resp&value=01_40_90552354117&id=" + rf.ID, reply);
        }
    }
}
