/*
 * Checks the device rules that sit between a board's raw lines and what a job sees: analog report
 * filtering and polling, button inversion and the sliding window, RGB remapping and limit
 * crossings, EEPROM format answers, ID manager positions, panels built late, and temperature
 * crossing events. Most tests build a device from a welcome line on a bare board, feed it board
 * lines with BoardSays, then wait on a condition before asserting, since answers are handled off
 * the test thread. Engine output, event queues and sent lines are compared in order, so the order
 * of steps in each test matters.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Xunit;

namespace Ozeki.Tests.Devices
{
    /// <summary>
    /// The rules the sensor and input jobs rest on: report thresholds and polling, active-low
    /// inversion, the button handler's sliding window, the RGB remap and limits, and the
    /// temperature controller's once-per-target crossing events.
    /// </summary>
    public class DeviceRuleTests
    {
        [Fact]
        public void AnalogSensor_ThresholdsFilterReportsAndPollingAsksForValues()
        {
            // The welcome line makes the bare board create the sensor with id Thr001; every later
            // board line must carry that id to reach it.
            var sensor = Boards.Bare<OzAnalogSensor>("c=welcome&id=Thr001&type=OzAnalogSensor&pos=1&t=0", out var board);
            var engine = DeviceBoard.EngineOutput(sensor);
            // Reports are filtered locally instead of sent immediately, with above 800, below 100
            // and change 50 enabled.
            var c = sensor.Config;
            (c.ReportImmediately, c.MessageIfAbove, c.AboveThreshold, c.MessageIfBelow, c.BelowThreshold) = (false, true, 800, true, 100);
            (c.MessageIfSignificantChange, c.SignificantChangeThreshold) = (true, 50);

            // The repeated above at 920 and below at 40 each come straight after a report of their
            // own kind.
            foreach (var report in new[] { "above&value=900", "above&value=920", "below&value=50", "below&value=40", "change&value=500", "above&value=850" })
            {
                board.BoardSays("c=" + report + "&id=Thr001");
            }
            // All six reports are logged, so the filtering seen in the engine is not from lost
            // lines.
            board.Wait(() => sensor.DetectionLogCache.Entries.Count == 6, "six reports");
            // Only the first of two back-to-back aboves or belows reaches the engine; 850 passes
            // again because a below and a change came between it and the last above.
            Assert.Equal(new[] { "900", "50", "500", "850" }, engine);

            (c.EnablePolling, c.PollingInterval) = (true, TimeSpan.FromMilliseconds(50));
            sensor.HostConfigUpdated();
            // The first three sent lines are the configured reports, so lines four and five are
            // the first two polls.
            var polls = board.SentTo(sensor, 5).Skip(3).Take(2);
            // Turning polling off and applying the config again stops further getvalue lines.
            c.EnablePolling = false;
            sensor.HostConfigUpdated();

            // The reports go out change first, then above, then below, each with its configured
            // threshold.
            Assert.Equal(new[] { "c=repchange&value=50", "c=repabove&value=800", "c=repbelow&value=100" }, board.SentTo(sensor, 3).Take(3));
            Assert.Equal(new[] { "c=getvalue", "c=getvalue" }, polls);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Button_ActiveLowInvertsTheReportedState(bool activeLow)
        {
            var button = Boards.Bare<OzButtonController>("c=welcome&id=Low001&type=OzButtonController&pos=1&t=0", out var board);
            button.Config.ActiveLow = activeLow;
            var engine = DeviceBoard.EngineOutput(button);
            var states = new ConcurrentQueue<bool>();
            button.OnButtonStateChanged += (s, e) => states.Enqueue(e.State);

            board.BoardSays("c=buttonstatechange&state=1&id=Low001");
            board.Wait(() => engine.Count == 1, "the state");

            // State keeps the raw level from the board, while the event and the engine get it
            // inverted when ActiveLow is set: state=1 gives event false and engine off.
            Assert.True(button.State);
            Assert.Equal(!activeLow, states.Single());
            Assert.Equal(activeLow ? "off" : "on", engine.Single());
        }

        [Fact]
        public void Button_SlidingWindowSendsOnlyTheLastStateOnceTheWindowIsQuiet()
        {
            var button = Boards.Bare<OzButtonController>("c=welcome&id=Win001&type=OzButtonController&pos=1&t=0", out var board);
            (button.Config.UseSlidingWindow, button.Config.WindowSizeInSeconds) = (true, 1);
            var engine = DeviceBoard.EngineOutput(button);
            var states = new ConcurrentQueue<bool>();
            button.OnButtonStateChanged += (s, e) => states.Enqueue(e.State);

            // 0, 1, 0 within one window; only the last of these is expected to reach the engine.
            foreach (var state in new[] { "0", "1", "0" })
            {
                board.BoardSays("c=buttonstatechange&state=" + state + "&id=Win001");
            }
            // Every state still raises the event at once; the window only holds back the engine
            // line.
            board.Wait(() => states.Count == 3, "three states");
            // Timing starts once the last state has arrived, so the elapsed time measures the
            // quiet window.
            var quiet = Stopwatch.StartNew();
            Assert.Empty(engine);
            board.Wait(() => engine.Count == 1, "the window to close");

            // With a one second window the engine line comes no earlier than about 800 ms after
            // the last state, leaving room for timer slack.
            Assert.True(quiet.ElapsedMilliseconds > 800, quiet.ElapsedMilliseconds + " ms");
            // With the default config a raw 0 comes out as true, so 0, 1, 0 becomes true, false,
            // true.
            Assert.Equal(new[] { true, false, true }, states);
            Assert.Equal("on", engine.Single());
        }

        [Fact]
        public void RgbSensor_RemapIsInvertedAndClampedAndLimitsCountOnlyCrossings()
        {
            // Maximum 1100 and minimum 100 on every channel give a span of 1000 microseconds.
            var sensor = new OzRgbSensor { MaxValues = new OzRgbData(1100, 1100, 1100), MinValues = new OzRgbData(100, 100, 100) };
            // A sensor with no limits cannot remap and returns null.
            Assert.Null(new OzRgbSensor().RemapMicrosecondsToRGB(new OzRgbData(1, 2, 3)));
            Assert.True(sensor.IsCalibrated);
            // A channel whose max equals its min, red here, leaves the sensor uncalibrated.
            Assert.False(new OzRgbSensor { MaxValues = new OzRgbData(100, 1100, 1100), MinValues = new OzRgbData(100, 100, 100) }.IsCalibrated);

            // The remap is inverted: 350 gives (1100 - 350) / 1000 * 255 = 191.25, shown as 191;
            // the minimum 100 gives 255 and the maximum 1100 gives 0.
            Assert.Equal("191,255,0", sensor.RemapMicrosecondsToRGB(new OzRgbData(350, 100, 1100)).ToString());
            // Values outside the range are clamped: 50 and 99 under the minimum give 255, 1200
            // over the maximum gives 0.
            Assert.Equal("255,0,255", sensor.RemapMicrosecondsToRGB(new OzRgbData(50, 1200, 99)).ToString());
            // The reverse: 200 gives 1100 - 200 / 255 * 1000 ≈ 315.7, shown as 315; 0 maps to 1100
            // and 255 to 100.
            Assert.Equal("315,1100,100", sensor.RemapRGBToMicroseconds(new OzRgbData(200, 0, 255)).ToString());

            // Only red limits are set: above 200, below 50, significant change 10.
            sensor.Config = new OzRgbSensor_Config { RedAbove = 200, RedBelow = 50, RedThreshold = 10 };
            var prev = new OzRgbData(190, 0, 0);
            // From 190 to 210 red crosses 200 upward, which counts.
            Assert.True(OzMH_RGB_Sensor.IsAbove(sensor, new OzRgbData(210, 0, 0), prev));
            // Staying above, 210 to 230, is not a new crossing.
            Assert.False(OzMH_RGB_Sensor.IsAbove(sensor, new OzRgbData(230, 0, 0), new OzRgbData(210, 0, 0)));
            // Red does not cross, and green and blue at 255 do not count while their limits are
            // unset.
            Assert.False(OzMH_RGB_Sensor.IsAbove(sensor, new OzRgbData(190, 255, 255), prev));
            // 60 to 40 crosses the lower limit of 50.
            Assert.True(OzMH_RGB_Sensor.IsBelow(sensor, new OzRgbData(40, 0, 0), new OzRgbData(60, 0, 0)));
            // A red change of exactly 10 meets the threshold.
            Assert.True(OzMH_RGB_Sensor.IsSignificantChange(sensor, new OzRgbData(200, 0, 0), prev));
            // Red moves only 5; the large green and blue changes are not counted with no
            // thresholds set for them.
            Assert.False(OzMH_RGB_Sensor.IsSignificantChange(sensor, new OzRgbData(195, 90, 90), prev));
        }

        [Fact]
        public void Eeprom_FormatAnswerWithItsCountsRaisesOnFormat()
        {
            // An emulator answers the EEPROM commands here, unlike the bare boards above.
            var board = DeviceBoard.Attach(new OzEEPROMControllerEmulator());
            var eeprom = board.Device<OzEEPROMController>();
            var formats = new ConcurrentQueue<EventArgs>();
            eeprom.OnFormat += (s, e) => formats.Enqueue(e);

            // The emulator's own answer reports 0 blocks, size 2400 and 2400 free.
            eeprom.Format();
            board.Wait(() => formats.Count == 1, "the emulator's format answer");
            // A format answer in the board's documented form, with its counts, raises OnFormat
            // too.
            board.BoardSays("c=format_resp&num_blocks=0&eeprom_size=4096&free_space=4095&id=EEPROM&t=2");
            board.Wait(() => formats.Count == 2, "the documented format answer");

            Assert.Equal(new[] { "0 2400 2400", "0 4096 4095" }, formats.Cast<EEPROMInfoEventArgs>().Select(e => $"{e.NumBlocks} {e.Size} {e.FreeSpace}"));
        }

        [Fact]
        public void IdManagerEmulator_SetIdKeepsTheDeviceAtItsPosition()
        {
            var idm = new OzIDManagerEmulator();
            var board = DeviceBoard.Attach(idm);
            var manager = board.Device<OzIDManager>();
            var first = new OzBuzzerControllerEmulator();
            var second = new OzBuzzerControllerEmulator();
            // Devices take positions in the order they connect: first at 0, second at 1.
            idm.ConnectToIDManager(first);
            idm.ConnectToIDManager(second);
            // Position 1 being present means both buzzers are registered.
            board.Wait(() => manager.Devices.ContainsKey(1), "the buzzers at positions 0 and 1");
            var answers = new ConcurrentQueue<string>();
            manager.OnIdResponseReceived += (s, e) => answers.Enqueue(e.DeviceNumber + " " + e.Id);

            manager.SetId(0, "NEWID1");
            manager.GetId(0);
            manager.GetId(1);
            board.Wait(() => answers.Count == 3, "set and get answers");

            // The set answer and the get for position 0 both show the new ID, and position 1 still
            // reports the second buzzer's own ID.
            Assert.Equal(new[] { "0 NEWID1", "0 NEWID1", "1 " + second.ID }, answers);
        }

        [Fact]
        public void Panels_AnswersBeforeTheViewIsBuiltAreIgnoredAndAConnectedDeviceIsKept()
        {
            var log = new InputJobTests.LogLines();
            OzHW.LogSource.AddConsumer(log);
            var lcd = Boards.Emulated<OzLcdController>(new OzLcdControllerEmulator(), out _);
            var eeprom = Boards.Emulated<OzEEPROMController>(new OzEEPROMControllerEmulator(), out _);
            var idm = new OzIDManagerEmulator();
            var manager = Boards.Emulated<OzIDManager>(idm, out var board);
            // HostInitGUI creates the panels, but their views are built only by GetTestGPC, so the
            // answers below arrive while the views are missing.
            lcd.HostInitGUI();
            eeprom.HostInitGUI();
            var idPanel = manager.HostInitGUI();
            var answers = new ConcurrentQueue<string>();
            lcd.OnBacklightChanged += (s, e) => answers.Enqueue("backlight");
            eeprom.OnReadResp += (s, e) => answers.Enqueue("read");
            manager.OnIdResponseReceived += (s, e) => answers.Enqueue("id");

            DeviceBoard.Say(lcd, "Hello");
            DeviceBoard.Say(lcd, "!backlighton");
            eeprom.GetInfo();
            eeprom.Read(0, "int", 0);
            idm.ConnectToIDManager(new OzBuzzerControllerEmulator());
            // The buzzer must be registered before its ID can be asked for by position.
            board.Wait(() => manager.Devices.Count == 1, "the buzzer");
            manager.GetId(0);
            // Only the backlight, read and ID answers are queued; GetInfo's answer adds none of
            // them.
            board.Wait(() => answers.Count == 3, "the answers");
            idPanel.GetTestGPC();

            // No handler met a missing view: a null reference would have logged an Object
            // reference message.
            Assert.DoesNotContain(log.Lines, l => l.Contains("Object reference"));
            // The grid picks up the buzzer that connected before the view existed.
            Assert.Single(Boards.Control<OzGPC_Grid<OzManagedDevice>>(idPanel, "_grid").ItemManager.Select().Query());
        }

        [Fact]
        public void TemperatureController_CrossingEventsFireOncePerTarget()
        {
            var controller = Boards.Bare<OzTemperatureController>("c=welcome&id=IqlZci&type=OzTemperatureController&pos=2&name=MyThermostat&t=3", out var board);
            // A long timeout keeps commands waiting for the answers the test sends by hand.
            board.Manager.Protocol.ResponseTimeout = TimeSpan.FromSeconds(10);
            var events = new ConcurrentQueue<string>();
            controller.OnTemperatureWentAbove += (s, e) => events.Enqueue("above " + e.Temperature.Value);
            controller.OnTemperatureWentBelow += (s, e) => events.Enqueue("below " + e.Temperature.Value);
            controller.OnTemperatureReached += (s, e) => events.Enqueue("reached " + e.Temperature.Value);

            controller.SetBeta(20);
            board.SentTo(controller, 1);
            board.BoardSays("c=setbeta_resp&value=20&id=IqlZci");
            // SetTemperature first sends setheaterinfo to turn reports on; settemp follows only
            // after that answer, as the next check shows.
            controller.SetTemperature(200, false);
            board.SentTo(controller, 2);
            board.BoardSays("c=setheaterinfo_resp&state=1&interval=2000&id=IqlZci");
            Assert.Equal(new[] { "c=setbeta&value=20", "c=setheaterinfo&interval=2000&state=1", "c=settemp&temp=200" }, board.SentTo(controller, 3));
            board.BoardSays("c=settemp_resp&temp=200.00&id=IqlZci");
            // Readings against a target of 200: 20 is below, 100 raises nothing, 195 raises both
            // above and reached, 198 and 150 raise nothing more.
            foreach (var temp in new[] { "20", "100", "195", "198", "150" })
            {
                board.BoardSays("c=heaterinfo&temp=" + temp + "&desiredtemp=200.00&state=1&id=IqlZci&t=1");
            }
            // Each reading logs a Temperature line, so five of them show every reading was
            // handled.
            board.Wait(() => controller.DetectionLogCache.Entries.Count(l => l.Text.StartsWith("Temperature: ")) == 5, "five readings");

            // 150 falls back under the target without a second below event, because each crossing
            // fires once per target.
            Assert.Equal(new[] { "below 20", "above 195", "reached 195" }, events);
        }
    }
}
