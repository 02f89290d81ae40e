/*
 * Runs one test per sensor job: the driver chosen by the welcome line, the reports its
 * configuration sends, typed commands such as read, and board reports reaching events and the
 * engine. Bare boards have the test play the documented lines by hand; emulated boards answer
 * commands themselves, which the tests confirm through Received. Configuration is applied with
 * HostConfigure followed by HostConfigUpdated, and sent lines are read in order with SentTo, so
 * earlier sends shift the indexes of later ones.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Xunit;

namespace Ozeki.Tests.Devices
{
    /// <summary>
    /// One test per sensor job, from the host start's side: the driver the welcome picks, its
    /// configured reports, typed "read"/commands and the board's reports reaching events and engine.
    /// Boards without an emulator are bare boards playing the lines the code documents.
    /// </summary>
    public class SensorJobTests
    {
        [Fact]
        public void AnalogSensor_ConfiguredReportsGoOutOnConnect_ReadAndReportsReachTheEngine()
        {
            var sensor = Boards.Bare<OzAnalogSensor>("c=welcome&id=knRJ67&type=OzAnalogSensor&pos=2&name=MyAnalogSensor&t=3", out var board);
            var engine = DeviceBoard.EngineOutput(sensor);
            var events = new ConcurrentQueue<string>();
            sensor.OnSignificantValueChanged += (s, e) => events.Enqueue("change " + e.Value);
            sensor.OnAboveValueChanged += (s, e) => events.Enqueue("above " + e.Value);
            sensor.OnBelowValueChanged += (s, e) => events.Enqueue("below " + e.Value);

            // 1 and true are both accepted as on; only change and above reports are enabled.
            sensor.HostConfigure("MessageIfSignificantChange=1&SignificantChangeThreshold=5&MessageIfAbove=true&AboveThreshold=800");
            sensor.HostConfigUpdated();
            // No repbelow goes out, as below reports are not enabled.
            var reports = new[] { "c=repchange&value=5", "c=repabove&value=800" };
            Assert.Equal(reports, board.SentTo(sensor, 2));
            // A second welcome from the same board, as after a reconnect, sends the same two
            // reports again.
            board.BoardSays("c=welcome&id=knRJ67&type=OzAnalogSensor&pos=2&name=MyAnalogSensor&t=9");
            Assert.Equal(reports, board.SentTo(sensor, 4).Skip(2));

            // read is answered with Success and sends getvalue as the fifth line.
            Assert.Equal(OzProcResult.Success, DeviceBoard.Say(sensor, "read"));
            Assert.Equal("c=getvalue", board.SentTo(sensor, 5)[4]);
            // The read answer and the change and above reports reach the engine; the below report
            // raises its event but adds no engine line, with below reports not enabled.
            board.BoardSays("c=getvalue_resp&value=562&id=knRJ67&t=4");
            board.BoardSays("c=change&value=112&id=knRJ67&t=5");
            board.BoardSays("c=above&value=900&id=knRJ67&t=6");
            board.BoardSays("c=below&value=20&id=knRJ67&t=7");
            board.Wait(() => events.Count == 3 && engine.Count == 3, "three reports");

            Assert.Equal(new[] { "change 112", "above 900", "below 20" }, events);
            Assert.Equal(new[] { "562", "112", "900" }, engine);
        }

        [Theory]
        [InlineData("OzDHTSensor")]
        [InlineData("OzUltraSonicSensorEmulator")]
        public void DhtAndUltrasonic_ReadIsAnsweredAndChangesReachTheEngine(string board)
        {
            DeviceBoard b;
            // The ultrasonic sensor is used through the analog sensor type; its emulator answers
            // by itself, while the bare DHT board does not.
            OzAnalogSensor sensor = board == "OzDHTSensor"
                ? Boards.Bare<OzDHTSensor>("c=welcome&id=Dht001&type=OzDHTSensor&pos=1&name=MyDht&t=0", out b)
                : Boards.Emulated<OzUltraSonicSensor>(new OzUltraSonicSensorEmulator { ID = "Us0001" }, out b);
            var engine = DeviceBoard.EngineOutput(sensor);

            DeviceBoard.Say(sensor, "read");
            Assert.Equal("c=getvalue", b.SentTo(sensor, 1)[0]);
            // The ultrasonic read is answered by its emulator; the bare DHT board leaves it to
            // time out.
            b.Wait(() => sensor.ConnectionState == OzConnectionState.Idle, "the answer or its timeout");
            // Change reports are turned on so the ultrasonic change line reaches the engine.
            sensor.Config.MessageIfSignificantChange = true;
            // The DHT answer arrives after its read has timed out and still reaches the engine.
            b.BoardSays("c=" + (board == "OzDHTSensor" ? "getvalue_resp&value=23.5" : "change&value=35.25") + "&id=" + sensor.ID);
            b.Wait(() => engine.Count == 1, "a reading");

            Assert.Equal(board == "OzDHTSensor" ? "23.5" : "35.25", engine[0]);
            if (board != "OzDHTSensor")
            {
                // The second received line is the emulator's answer to the read.
                Assert.StartsWith("c=getvalue_resp&id=Us0001", b.Received[1]);
            }
        }

        [Fact]
        public void TemperatureController_TargetReadingAndReportSwitchAreAnsweredByItsEmulator()
        {
            var controller = Boards.Emulated<OzTemperatureController>(new OzTemperatureControllerEmulator(), out var board);
            var engine = DeviceBoard.EngineOutput(controller);
            var set = new ConcurrentQueue<double>();
            var info = new ConcurrentQueue<double>();
            controller.OnTemperatureSet += (s, e) => set.Enqueue(e.Temperature.Value);
            controller.OnHeaterInfoReceived += (s, e) => info.Enqueue(e.Temperature.Value);

            // A number sets the target and returns Processed; the set event carries 180.
            Assert.Equal(OzProcResult.Processed, DeviceBoard.Say(controller, "180"));
            board.Wait(() => set.Count == 1, "the target set");
            Assert.Equal(OzProcResult.Processed, DeviceBoard.Say(controller, "read"));
            board.Wait(() => info.Count == 1 && engine.Count == 1, "a reading");
            Assert.Equal(OzProcResult.Processed, DeviceBoard.Say(controller, "reportoff"));
            Assert.Equal(OzProcResult.Processed, DeviceBoard.Say(controller, "reporton"));
            // Heater reports are enabled before settemp; reportoff and reporton send state 0 and 1
            // with the same interval.
            var sent = board.SentTo(controller, 5).Take(5);
            board.WaitReceived(6);

            Assert.Equal(new[] { "c=setheaterinfo&interval=2000&state=1", "c=settemp&temp=180", "c=getvalue", "c=setheaterinfo&interval=2000&state=0", "c=setheaterinfo&interval=2000&state=1" }, sent);
            Assert.Equal(180, set.First());
            Assert.StartsWith("c=setheaterinfo_resp&state=1&interval=2000", board.Received[1]);
            // The engine line is Temp= followed by the reading from the heater info event.
            Assert.Equal("Temp=" + info.First().ToString(), engine.First());
            Assert.True(info.First() > 0);
        }

        [Fact]
        public void TemperatureController_EmulatorAnswersPushInfoOffWithZeroInterval()
        {
            var controller = Boards.Emulated<OzTemperatureController>(new OzTemperatureControllerEmulator(), out var board);

            // Written straight to the port to check the emulator's answer to state 0 with interval
            // 0.
            board.Manager.Port.WriteLine("c=setheaterinfo&interval=0&state=0&t=1&id=" + controller.ID);
            board.WaitReceived(2);

            Assert.StartsWith("c=setheaterinfo_resp&state=0&interval=0&t=1", board.Received[1]);
        }

        [Fact]
        public void RgbSensor_CalibratedOnItsFormThenReportsAndReadsReachTheEngine()
        {
            var sensor = Boards.Bare<OzRgbSensor>("c=welcome&id=knRJ67&type=OzRgbSensor&pos=1&name=MyRgbSensor&t=1", out var board);
            var engine = DeviceBoard.EngineOutput(sensor);
            var above = new ConcurrentQueue<string>();
            sensor.OnAboveValueChanged += (s, e) => above.Enqueue(e.Data.ToString());

            // The Calibration setting's control is taken from the settings form.
            var calibrate = (OzGPC_RgbSensor_Calibrate)OzSettingsForm.Read(sensor).Single(f => f.Property.Name == "Calibration").Control;
            // Measuring black sends getvalue; its 1100 answer sets MaxValues.
            Boards.Click(calibrate, "_measureBlack");
            board.SentTo(sensor, 1);
            board.BoardSays("c=getvalue_resp&r=1100&g=1100&b=1100&id=knRJ67&t=2");
            board.Wait(() => sensor.MaxValues != null && sensor.ConnectionState == OzConnectionState.Idle, "black measured");
            // Measuring white with 100 sets the minimum and completes calibration.
            Boards.Click(calibrate, "_measureWhite");
            board.SentTo(sensor, 2);
            board.BoardSays("c=getvalue_resp&r=100&g=100&b=100&id=knRJ67&t=3");
            board.Wait(() => Boards.Control<OzGPC_Label>(calibrate, "_calibratedLabel").Text == "Your sensor is calibrated", "white measured");
            Assert.True(sensor.IsCalibrated);

            // RGB limits become microseconds through the inverted remap, so an RGB above goes out
            // as repbelow: 200 gives 315.
            sensor.HostConfigure("reportabove=200,200,200&reportPeriodic=30");
            sensor.HostConfigUpdated();
            // reportChange=10 gives red 1100 - 10 / 255 * 1000 ≈ 1060; reportbelow 50, 60, 70
            // gives repabove 903, 864, 825; reportabove=x does not parse and the earlier 315
            // stays.
            sensor.HostConfigure("reportChange=10&reportbelow=50,60,70&reportabove=x");
            sensor.HostConfigUpdated();
            Assert.Equal(new[] { "c=repchange&r=0&g=0&b=0", "c=repbelow&r=315&g=315&b=315", "c=repabove&r=0&g=0&b=0" }, board.SentTo(sensor, 5).Skip(2));
            Assert.Equal(new[] { "c=repchange&r=1060&g=1100&b=1100", "c=repbelow&r=315&g=315&b=315", "c=repabove&r=903&g=864&b=825" }, board.SentTo(sensor, 8).Skip(5));
            // reportPeriodic=30 sets the polling interval to 30 seconds.
            Assert.Equal(TimeSpan.FromSeconds(30), sensor.Config.PollingInterval);

            // A board below is an RGB above: 350 gives (1100 - 350) / 1000 * 255 ≈ 191.
            board.BoardSays("c=below&r=350&g=350&b=350&id=knRJ67&t=4");
            // 80 and 90 lie under the minimum and clamp to 255; 1000 gives 25.5, shown as 25.
            board.BoardSays("c=below&r=80&g=90&b=1000&id=knRJ67&t=5");
            Assert.Equal(OzProcResult.Processed, DeviceBoard.Say(sensor, "read"));
            Assert.Equal("c=getvalue", board.SentTo(sensor, 9)[8]);
            // 80, 400 and 934 give 255, 178 and 42.
            board.BoardSays("c=getvalue_resp&r=80&g=400&b=934&id=knRJ67&t=6");
            board.Wait(() => engine.Count >= 3, "three messages");

            // Only the two board reports raise the above event; the read answer reaches just the
            // engine.
            Assert.Equal(new[] { "191,191,191", "255,255,25" }, above);
            Assert.Equal(new[] { "191,191,191", "255,255,25", "255,178,42" }, engine);
        }

        [Fact]
        public void GyroscopeSensor_ResetSetAndInfoAreAnswered()
        {
            var gyro = Boards.Bare<OzGyroscopeSensor>("c=welcome&id=XnSicK&type=OzGyroscopeSensor&pos=2&name=MyGyroscope&t=3", out var board);
            var engine = DeviceBoard.EngineOutput(gyro);
            var events = new ConcurrentQueue<string>();
            gyro.OnAutoConf += (s, e) => events.Enqueue("autoconf " + e.SampleSize);
            gyro.OnSet += (s, e) => events.Enqueue("set " + e.AccelRange + " " + e.GyroRange + " " + e.ClockSource);
            gyro.OnInfoReceived += (s, e) => events.Enqueue("info " + e.AccX + " " + e.AngZ + " " + e.Temp);

            // reset sends auto_conf with sample size 1000.
            DeviceBoard.Say(gyro, "reset");
            board.SentTo(gyro, 1);
            board.BoardSays("c=auto_conf_resp&sample_size=1000&id=XnSicK&t=3");
            gyro.Set(GyroAccelRange.Sixteen, GyroRange.TwoThousand, GyroClockSource.Zero);
            board.SentTo(gyro, 2);
            board.BoardSays("c=set_resp&acc_range=16&gyro_range=2000&clk_source=0&id=XnSicK&t=4");
            DeviceBoard.Say(gyro, "info");
            var sent = board.SentTo(gyro, 3);
            // Each field at its lowest; -16.00 appears as -16 in the event text.
            board.BoardSays("c=getvalue_resp&accx=-16.00&accy=-16.00&accz=-16.00&rotx=-2000.00&roty=-2000.00&rotz=-2000.00&angx=-90.00&angy=-90.00&angz=-90.00&temp=-40.00&id=XnSicK&t=5");
            board.Wait(() => events.Count == 3 && engine.Count == 1, "three answers");

            Assert.Equal(new[] { "c=auto_conf&sample_size=1000", "c=set&acc_range=16&gyro_range=2000&clk_source=0", "c=getvalue" }, sent);
            Assert.Equal(new[] { "autoconf 1000", "set Sixteen TwoThousand Zero", "info -16 -90 -40" }, events);
            Assert.Contains("accx=-16", engine[0]);
        }

        [Fact]
        public void GyroscopeController_GyroDataReachesItsEventAndPanel()
        {
            var gyro = Boards.Bare<OzGyroscopeController>("c=welcome&id=Gc0001&type=OzGyroscopeController&pos=1&name=MyGyro&t=0", out var board);
            var panel = (OzGPC_OzGyroscopeController)gyro.HostInitGUI();
            panel.GetTestGPC();
            var events = new ConcurrentQueue<OzGyroscopeEventArgs>();
            gyro.OnGyroscopeInfo += (s, e) => events.Enqueue(e);

            // Roll, pitch, yaw and rotation rate in one gyrodata line.
            board.BoardSays("c=gyrodata&roll=10.5&pitch=-20&yaw=30&rotationRate=5&id=Gc0001&t=1");
            board.Wait(() => events.Count == 1, "gyro data");

            var e = events.Single();
            // Roll, pitch and yaw map to the fields named Bolintas_roll_x, Emeles_pitch_y and
            // Legyezes_yaw_z.
            Assert.Equal((10.5, -20.0, 30.0, 5.0), (e.Bolintas_roll_x, e.Emeles_pitch_y, e.Legyezes_yaw_z, e.RotationRate));
            // The yaw label shows 30, and the Y compass takes the pitch of -20.
            Assert.Equal("30", Boards.Control<OzGPC_Label>(panel, "legyezes_yaw_z").Text);
            Assert.Equal(-20, Boards.Control<OzGPC_Compass>(panel, "controllerY").Angle.Value);
        }
    }
}
