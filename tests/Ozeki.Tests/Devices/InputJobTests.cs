/*
 * Runs one test per input job and for the DC motor job: a welcome line or an emulator picks the
 * driver, then typed text through DeviceBoard.Say, panel controls and board lines drive it. Each
 * test checks lines sent to the board, events raised on the device and lines passed to the engine,
 * plus panel events or labels where a panel exists. Panels are created with HostInitGUI and their
 * views built with GetTestGPC, and one test changes that order on purpose. LogLines collects log
 * messages so a test can assert what was or was not logged.
 */
using System.Collections.Concurrent;
using Xunit;

namespace Ozeki.Tests.Devices
{
    /// <summary>
    /// One test per input (and DC motor) job: the driver its board's welcome picks, its typed
    /// commands and panel commands, and what the board reports reaching events, panel and engine.
    /// </summary>
    public class InputJobTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ButtonAndOpticalGate_PanelCommandsAreAnsweredAndStateChangesReachTheEngine(bool gate)
        {
            DeviceBoard board;
            // The optical gate controller is used through the button controller type, so one body
            // covers both.
            OzButtonController button = gate
                ? Boards.Emulated<OzOpticalGateController>(new OzOpticalGateControllerEmulator(), out board)
                : Boards.Emulated<OzButtonController>(new OzButtonControllerEmulator(), out board);
            var engine = DeviceBoard.EngineOutput(button);
            var panel = button.HostInitGUI();
            panel.GetTestGPC();

            // Switching pull-up on and clicking Get state send two commands, in that order.
            Boards.Control<OzGPC_SwitchButton>(panel, "_sbPullup").HostSwitch(true);
            Boards.Click(panel, "_btnGetState");
            Assert.Equal(new[] { "c=enablepullup&state=1", "c=getstate" }, board.SentTo(button, 2));
            // The emulator's getstate answer yields the first engine line.
            board.Wait(() => engine.Count == 1, "the state asked for");
            board.BoardSays("c=buttonstatechange&state=0&id=" + button.ID);
            board.BoardSays("c=buttonstatechange&state=1&id=" + button.ID);
            board.Wait(() => engine.Count == 3 && panel.Events.Count == 3, "three states");

            // The second received line answers the pull-up command, and PullupState follows it.
            Assert.StartsWith("c=enablepullup_resp", board.Received[1]);
            Assert.Equal(OzButtonController.PullupMode.Enable, button.PullupState);
            // Engine lines: the getstate answer, then raw 0 as on and raw 1 as off.
            Assert.Equal(new[] { "on", "on", "off" }, engine);
            Assert.EndsWith(" off", panel.Events[2]);
        }

        [Fact]
        public void Joystick_ResetIsAnsweredAndMovesOverTheThresholdReachTheEngine()
        {
            var joystick = Boards.Emulated<OzJoystickController>(new OzJoystickControllerEmulator(), out var board);
            var panel = joystick.HostInitGUI();
            panel.GetTestGPC();
            var engine = DeviceBoard.EngineOutput(joystick);
            var moves = new ConcurrentQueue<string>();
            joystick.JoystickChanged += (s, e) => moves.Enqueue(e.X + "," + e.Y + "," + e.IsPushed);

            // The typed reset is accepted with OK and goes out as reset_joystick twice.
            Assert.Equal(OzProcResult.OK, DeviceBoard.Say(joystick, "reset"));
            Assert.Equal(new[] { "c=reset_joystick", "c=reset_joystick" }, board.SentTo(joystick, 2));
            board.WaitReceived(3);
            // Four moves: the second shifts x by 3 and y by 4 with the button unchanged, the third
            // releases the button, the fourth moves x by 15.
            board.BoardSays("c=joystick_changed&x=112&y=164&button=1&id=" + joystick.ID);
            board.BoardSays("c=joystick_changed&x=115&y=160&button=1&id=" + joystick.ID);
            board.BoardSays("c=joystick_changed&x=115&y=160&button=0&id=" + joystick.ID);
            board.BoardSays("c=joystick_changed&x=100&y=160&button=0&id=" + joystick.ID);
            // All four raise JoystickChanged, but only three reach the engine.
            board.Wait(() => moves.Count == 4 && engine.Count == 3, "four moves");

            Assert.StartsWith("c=reset_resp", board.Received[1]);
            // The small second move is dropped; the button change and the step of 15 in x are
            // passed on.
            Assert.Equal(new[] { "x=112&y=164&button=1", "x=115&y=160&button=0", "x=100&y=160&button=0" }, engine);
            // The panel label shows the last move.
            Assert.Equal("X: 100 Y: 160", Boards.Control<OzGPC_Label>(panel, "_coordinateState").Text);
        }

        [Fact]
        public void Joystick_ReadingsBeforeThePanelIsShownAreIgnoredByIt()
        {
            var log = new LogLines();
            OzSystemLogger.AddSyslogConsumer(log);
            var joystick = Boards.Emulated<OzJoystickController>(new OzJoystickControllerEmulator(), out var board);
            var panel = joystick.HostInitGUI();
            var engine = DeviceBoard.EngineOutput(joystick);

            // This move arrives after HostInitGUI but before GetTestGPC builds the view.
            board.BoardSays("c=joystick_changed&x=112&y=164&button=1&id=" + joystick.ID);
            board.Wait(() => engine.Count == 1, "the move");
            panel.GetTestGPC();
            board.BoardSays("c=joystick_changed&x=100&y=160&button=0&id=" + joystick.ID);
            board.Wait(() => engine.Count == 2, "the second move");
            // Removing the consumer here keeps later messages out of the lines checked below.
            OzSystemLogger.RemoveSyslogConsumer(log);

            // No syslog line names JoystickChanged, so the early move did not fail in the panel.
            Assert.DoesNotContain(log.Lines, l => l.Contains("JoystickChanged"));
            // Once the view is built the label follows the next move.
            Assert.Equal("X: 100 Y: 160", Boards.Control<OzGPC_Label>(panel, "_coordinateState").Text);
        }

        [Fact]
        public void RotaryEncoder_ChangesAreAcknowledgedAndReachTheEngine()
        {
            var rotary = Boards.Emulated<OzRotaryController>(new OzRotaryControllerEmulator(), out var board);
            var engine = DeviceBoard.EngineOutput(rotary);
            var panel = rotary.HostInitGUI();

            board.BoardSays("c=rotarychange&button=1&left=0&right=0&id=" + rotary.ID + "&t=3");
            board.BoardSays("c=rotarychange&button=1&left=1&right=0&id=" + rotary.ID + "&t=4");
            board.BoardSays("c=rotarychange&button=0&left=0&right=1&id=" + rotary.ID + "&t=5");
            board.Wait(() => engine.Count == 3, "three changes");

            // The board's change is acknowledged with rotarychange_resp echoing its button, left
            // and right fields.
            Assert.Equal("c=rotarychange_resp&button=1&left=0&right=0", board.SentTo(rotary, 1)[0]);
            // One word per change: button pressed gives on, then left, then right.
            Assert.Equal(new[] { "on", "left", "right" }, engine);
            // The panel event and the detection log both describe the last change, where only
            // right is set.
            Assert.Equal("Rotary state changed: Button: Off, Left: Off, Right: On", panel.Events[2]);
            Assert.Equal("Btn: off, L: off, R: on", rotary.DetectionLogCache.Entries.Last().Text);
        }

        [Theory]
        [InlineData("c=welcome&id=K4e67Y&type=OzKeyboardController&pos=2&name=MyKeyboard&t=3", "c=keycode&value=6&id=K4e67Y&t=1", "Keycode:6", "Key: 6")]
        [InlineData("c=welcome&id=i479ZY&type=OzNfcReader&pos=2&name=MyNfcReader&t=3", "c=nfcreader&idhex=F9C8FBFE&id=i479ZY&t=3", "F9C8FBFE", "NFC Hex: F9C8FBFE")]
        [InlineData("c=welcome&id=nDf25g&type=OzIRTransceiver&pos=3&name=MyIRReceiver_1&t=4", "c=received&type=samsung&value=0xe0e0a05f&id=nDf25g&t=6", "samsung_0xe0e0a05f", "Received - Type: samsung, Keycode Hex: 0xe0e0a05f")]
        [InlineData("c=welcome&id=tsCbNw&type=OzRF24Transceiver&pos=2&name=MyRF24Receiver&t=3", "c=received&text=Hello world!&id=tsCbNw&t=5", "Hello world!", "Message received: Hello world!")]
        [InlineData("c=welcome&id=i479ZY&type=Oz433MhzTransceiverController&pos=2&name=MyTransceiver&t=3", "c=onreceivedid&value=hello1223&id=i479ZY&t=5", "hello1223", null)]
        public void Receivers_DocumentedEventsReachTheEngineAndPanel(string welcome, string line, string toEngine, string panelEvent)
        {
            // The welcome's type decides which driver Bare creates; the OzC_DeviceSerial base lets
            // one body drive them all.
            var device = Boards.Bare<OzC_DeviceSerial>(welcome, out var board);
            var engine = DeviceBoard.EngineOutput(device);
            var panel = device.HostInitGUI();
            // Some drivers have no panel; the null checks let such a case run without one.
            panel?.GetTestGPC();

            board.BoardSays(line);
            board.Wait(() => engine.Count == 1, "the event");

            Assert.Equal(toEngine, engine[0]);
            // The 433 MHz case expects no panel event.
            Assert.Equal(panelEvent, panel?.Events.Single());
        }

        [Fact]
        public void IrAndRf24_TypedTextIsSentAndItsAnswerReported()
        {
            var ir = Boards.Bare<OzIRTransceiver>("c=welcome&id=tsCbNw&type=OzIRTransceiver&pos=2&name=MyIRTransmitter_1&t=3", out var irBoard);
            var rf = Boards.Bare<OzRF24Transceiver>("c=welcome&id=tsCbNw&type=OzRF24Transceiver&pos=1&name=MyRF24Sender&t=2", out var rfBoard);
            var sent = new ConcurrentQueue<string>();
            ir.OnSendResponse += (s, e) => sent.Enqueue(e.Type + " " + e.KeyCodeHex);
            rf.OnSendResponse += (s, e) => sent.Enqueue(e.Message);
            var irEngine = DeviceBoard.EngineOutput(ir);

            // Typed IR text is type and value joined by an underscore, split into the send
            // command's type and value fields.
            Assert.Equal(OzProcResult.OK, DeviceBoard.Say(ir, "samsung_0xe0e0a05f"));
            // RF24 text is sent unchanged as the text field.
            DeviceBoard.Say(rf, "Hello world!");
            Assert.Equal("c=send&type=samsung&value=0xe0e0a05f", irBoard.SentTo(ir, 1)[0]);
            Assert.Equal("c=send&text=Hello world!", rfBoard.SentTo(rf, 1)[0]);
            // Each board's send_resp raises OnSendResponse on its own device.
            irBoard.BoardSays("c=send_resp&type=samsung&value=0xe0e0a05f&id=tsCbNw&t=5");
            irBoard.Wait(() => sent.Count == 1, "the IR answer");
            rfBoard.BoardSays("c=send_resp&text=Hello world!&id=tsCbNw&t=4");
            rfBoard.Wait(() => sent.Count == 2, "the RF24 answer");

            Assert.Equal(new[] { "samsung 0xe0e0a05f", "Hello world!" }, sent);
            // The IR answer also reaches the engine, written back in the typed form.
            Assert.Equal("samsung_0xe0e0a05f", irEngine.Single());
        }

        [Fact]
        public void BrowserController_PanelOpensUrlsWithoutWaitingForAnswers()
        {
            var browser = Boards.Bare<OzBrowserController>("c=welcome&id=Br0001&type=OzBrowserController&pos=1&name=MyBrowser&t=0", out var board);
            // A one-minute timeout would make any wait for navto_resp show: both URLs must go out
            // before any answer.
            board.Manager.Protocol.ResponseTimeout = TimeSpan.FromMinutes(1);
            var panel = browser.HostInitGUI();
            panel.GetTestGPC();

            foreach (var url in new[] { "http://127.0.0.1/a", "http://127.0.0.1/b" })
            {
                // Each click carries the URL as a request parameter, as the panel's form would.
                Boards.Click(panel, "_submit", new OzAjaxUpdateArgs { RequestParameters = { ["URL"] = url } });
            }
            var sent = board.SentTo(browser, 2);
            // A single late answer leaves the device idle.
            board.BoardSays("c=navto_resp&id=Br0001&t=0");

            Assert.Equal(new[] { "c=navto&url=http://127.0.0.1/a", "c=navto&url=http://127.0.0.1/b" }, sent);
            Assert.Equal(OzConnectionState.Idle, browser.ConnectionState);
        }

        [Fact]
        public void DoorPhone_TakesItsFourEventsAndLogsAPressedButton()
        {
            var log = new LogLines();
            OzHW.LogSource.AddConsumer(log);
            var door = Boards.Bare<OzDoorphoneController>("c=welcome&id=Dp0001&type=OzDoorphoneController&pos=1&name=MyDoor&t=0", out var board);
            var handled = new ConcurrentQueue<string>();
            door.OnDataReceived += (s, e) => handled.Enqueue(e.Item.Command);

            // Five lines of four kinds: card, button, card data and card swipe; the button is
            // pressed only in the third.
            foreach (var line in new[] { "oncard&state=on", "onbutton&state=off", "onbutton&state=on", "oncarddata&data=1234", "oncardswipe" })
            {
                board.BoardSays("c=" + line + "&id=Dp0001");
            }
            // Every line raises OnDataReceived, including the released button.
            board.Wait(() => handled.Count == 5, "five events");

            // Only the pressed button, state=on, logs the notification line.
            Assert.Single(log.Lines, l => l.Contains("Button pressed. Calling notification URL."));
        }

        [Fact]
        public void DcMotor_TypedSpeedsStopAndPanelThresholdsAreSent()
        {
            var motor = Boards.Bare<OzDCMotorControllerL298N>("c=welcome&id=IqlZci&type=OzDCMotorControllerL298N&pos=2&name=MyDCmotors&t=3", out var board);
            var panel = motor.HostInitGUI();
            panel.GetTestGPC();

            // on sends both speeds at 50, off sends stop, 30.057 is rounded to 30.06 for both
            // motors, 20, -40 sets A and B apart, and fast sends nothing.
            foreach (var text in new[] { "on", "off", "30.057", "20, -40", "fast" })
            {
                DeviceBoard.Say(motor, text);
            }
            // Each threshold is read from its text box when its button is clicked.
            Boards.Control<OzGPC_TextBox>(panel, "_tbMinThreshold").Value = "-50";
            Boards.Click(panel, "btnMinThreshold");
            Boards.Control<OzGPC_TextBox>(panel, "_tbMaxThreshold").Value = "80";
            Boards.Click(panel, "btnMaxThreshold");
            // The speed navigator sets -25; the update sends it for both motors with the
            // acceleration, since the accel switch is on.
            Boards.Control<OzGPC_TimelineNavigator>(panel, "_speedNavigatorA").HostClick(-25);
            Boards.Control<OzGPC_SwitchButton>(panel, "_accelSwitch").IsChecked = true;
            Boards.Control<OzGPC_TimelineNavigator>(panel, "_accelNavigator").HostClick(10);
            Boards.Click(panel, "btnUpdate");
            Boards.Click(panel, "btStop");

            // Eight lines: four from typed text, two thresholds, the update and the stop; fast
            // adding nothing keeps the count at eight.
            Assert.Equal(new[]
            {
                "c=set&speedA=50.00&speedB=50.00", "c=stop", "c=set&speedA=30.06&speedB=30.06", "c=set&speedA=20.00&speedB=-40.00",
                "c=setminthreshold&value=-50.00", "c=setmaxthreshold&value=80.00", "c=set&speedA=-25.00&speedB=-25.00&accel=10.00", "c=stop",
            }, board.SentTo(motor, 8));
        }

        /// <summary>Collects the log lines of a source.</summary>
        internal sealed class LogLines : OzLogConsumer
        {
            /// <summary>
            /// A concurrent queue, so messages can be added from other threads while the test
            /// reads.
            /// </summary>
            public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();

            public override void Consume(OzLogMessage message)
            {
                // Each message is stored in its string form, which the tests search with Contains.
                Lines.Enqueue(message.ToString());
            }
        }
    }
}
