/*
 * Drives a serially connected MPU6050 gyroscope and accelerometer through a line protocol. Public
 * command methods build OzPDULineProtocol messages and put them on the inherited command queue.
 * DoDataReceived sends each reply, by its command name, to a parser that turns the text parameters
 * into typed values and raises a matching event. Text messages routed to the device through In map
 * "reset" and "info" onto those same commands. Value readings are also sent back to the engine as
 * text when messaging is enabled. Replies are matched only by command name, never to the request
 * that caused them, and no state is kept beyond inherited members and event subscribers.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an MPU6050 gyroscope and accelerometer connected over a serial line.
    /// You can receive either the motion or measurement values it measured.
    /// </summary>
    [OzA_Icon(Gyro_icon, CircuitSymbol = "GyroControllerMPU6050CircuitSymbol.svg")]
    [OzA_NiceTypeName("Gyroscope")]
    [OzA_Description("MPU6050s are configurable accelerometers and gyroscopes. So you are capable to measure acceleration,\r\n                        rotation speed and temperature. The gravity is added to the acceleration. From these data the current angle of MPU6050 is\r\n                        calculated in degrees. You can set sensor ranges too. Bigger ranges imply less quility in measurements while smaller\r\n                        ranges makes the quility better. You can store a high variety of measured data to instantly react or later analyze them.", Description100 = "MPU6050s can measure acceleration (gravity added), rotation speed, current angle and temperature")]
    [DataContract(Namespace = "Ozeki", Name = "OzGyroscopeSensor")]
    public class OzGyroscopeSensor : OzC_DeviceSerial, IOzHelp
    {
        /// <summary>
        /// The icon file of the device type.
        /// </summary>
        public const string Gyro_icon = "GyroControllerMPU6050TypeIcon.svg";

        /// <summary>
        /// Replaces the inherited configuration with the gyroscope-specific config type, so the
        /// base serial device works with OzGyroscopeSensorConfig instead of a generic one.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzGyroscopeSensorConfig();
        }

        /// <summary>
        /// Supplies the device panel. GetTestGPC below builds a new instance of the same panel type
        /// on each call.
        /// </summary>
        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzGyroscopeSensor(this);
        }

        /// <summary>
        /// Entry point for every line the microcontroller sends after the welcome. It returns true
        /// only for the three recognised reply commands, and false for anything else or for any
        /// exception.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                // Each recognised reply first marks the device ready, then parses its parameters.
                // So any valid response, and not just a specific handshake, moves the device into
                // the ready state.
                switch (d.Command)
                {
                    // Reply to AutoConfigure; only the echoed sample size is read from it.
                    case "auto_conf_resp":
                        {
                            CallOnDeviceReady();

                            AutoConfRespReceived(d.Parameters);
                            return true;
                        }
                    // Reply to GetInfo, carrying the ten measured values.
                    case "getvalue_resp":
                        {
                            CallOnDeviceReady();

                            GetInfoRespReceived(d.Parameters);
                            return true;
                        }
                    // Reply to Set, echoing the ranges and clock source the device applied.
                    case "set_resp":
                        {
                            CallOnDeviceReady();

                            SetRespReveived(d.Parameters);
                            return true;
                        }
                    // An unknown command is logged and reported as unhandled. It does not mark the
                    // device ready.
                    default:
                        OzLogger.Log(OzHW.LogSource, LogLevel.Error, "OzGyroscopeSensor has sent an invalid command. Command: " + d.Command);
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Catches anything the parsers throw, such as a null Parameters dictionary, so one
                // malformed line cannot break the receive loop. The command name is logged with
                // the exception.
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occurred during data switching. Command: " + d.Command + ", " + ex);
                return false;
            }
        }

        /// <summary>
        /// This event is the first event the device sends to notify the computer about it's presence.
        /// </summary>
        /// <param name="d">The message from the Gyroscope to recognize.</param>
        /// <returns>True or false depending on success.</returns>
        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome("The welcome message is the first event the device sends\r\n                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=XnSicK&type=OzGyroscopeSensor&pos=2&name=MyGyroscope&t=3")]
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzGyroscopeSensor")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyGyroscope")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol d)
        {
            // Adds no logic of its own. The override exists so that the welcome documentation
            // attributes above can be attached to this device type.
            return base.OnWelcome(d);
        }

        /// <summary>
        /// This command occurs when a calibration happens and measurements took place to calibrate your Gyroscope.
        /// </summary>
        /// <param name="sampleSize">Unsigned Int. Size of the samples during the calibration.</param>
        [OzA_CommandName("Auto-configuration command")]
        [OzA_CommandInfo("Measures the offsets of your newly connected MPU6050 and calibrates it, this can take a minute, just lay it on a horizontal surface and do NOT touch it, just sit back and relax. This is important for the MPU6050 to work properly.<br>The MPU6050 automatically saves the calibration so you do not need to recalibrate it everytime.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=auto_conf&sample_size=1100&id=XnSicK&t=0")]
        [OzA_DeviceParameter_C("auto_conf")]
        [OzA_DeviceParameter(Parameter = "sample_size", Type = "unsigned int", Value = "0-65535", Functionality = "Optional parameter, default value: 1000. The size of the measurement sample during the calibration. The longer the sample size the more time the calibration will take.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void AutoConfigure(uint sampleSize)
        {
            // Builds a calibration request. The device answers with auto_conf_resp, which arrives
            // later through DoDataReceived and is not awaited here.
            OzPDULineProtocol d = new OzPDULineProtocol();
            d.Command = "auto_conf";
            // The sample size is sent as a decimal string, so 1100 becomes "sample_size=1100". The
            // "reset" text command in In calls this method with 1000.
            d.Parameters.Add("sample_size", sampleSize.ToString());

            // Queues the command instead of writing it directly, so it is sent in order with the
            // other commands waiting for this device.
            AppendToCommandQ(d);
        }

        /// <summary>
        /// This method processes the response to the auto-configuration command.
        /// </summary>
        /// <param name="parameters">The parameters of the response (sample_size).</param>
        [OzA_CommandName("Response to Auto-configuration command")]
        [OzA_Example("c=auto_conf_resp&sample_size=1100&id=XnSicK&t=3")]
        [OzA_DeviceParameter_C("auto_conf_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "sample_size", Type = "unsigned int", Value = "0-65535", Functionality = "The size of the measurement sample during the calibration.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void AutoConfRespReceived(Dictionary<string, string> parameters)
        {
            // OnAutoConf is raised only when sample_size is present and parses as an unsigned
            // integer. "1100" raises it with 1100, while a missing key, "-5" or "abc" raises no
            // event at all.
            uint sampleSize = 0;
            if (parameters.ContainsKey("sample_size") && uint.TryParse(parameters["sample_size"], out sampleSize))
            {
                CallOnAutoConf(sampleSize);
            }
        }

        /// <summary>
        /// This is a command which sets the measurement ranges for the accelerometer and the gyroscope. In term the range lower all
        /// results will be more precise, for a wider range there will be small faults.
        /// </summary>
        /// <param name="accelRange">The accelation range to benchmark.</param>
        /// <param name="gyroRange">The gyroscope range to benchmark.</param>
        /// <param name="clockSource">The gyroscope clock source to benchmark.</param>
        [OzA_CommandName("Set command")]
        [OzA_CommandInfo("Sets the acceleration range, gyroscope speed range and the clock source.<br><b>The default settings are the following:</b><br>accelerometer: +/- 2g (all setttings: 2, 4, 8, 16). The smaller the range the more precise is the measurement, because all axis(x, y, z) is measured on 16 bits.<br>gyroscope: +/- 250 degrees/sec (all setttings: 250, 500, 1000, 2000)<br>Defaultly sets clock source to X Gyro, which is slightly better than the internal clock source.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=set&acc_range=16&gyro_range=2000&clk_source=0&id=XnSicK&t=1")]
        [OzA_DeviceParameter_C("set")]
        [OzA_DeviceParameter(Parameter = "acc_range", Type = "specific bytes", Value = "2, 4, 8, 16", Functionality = "Sets the +/- g range of the accelerometer.")]
        [OzA_DeviceParameter(Parameter = "gyro_range", Type = "specific ints", Value = "250, 500, 1000, 2000", Functionality = "Sets the gyroscope's +/- degrees/s speed range.")]
        [OzA_DeviceParameter(Parameter = "clk_source", Type = "specific bytes", Value = "0,1,2,3,4,5,6,7", Functionality = "0: Internal oscillator<br>1: PLL with X Gyro reference<br>2: PLL with Y Gyro reference<br>3: PLL with Z Gyro reference<br>4: PLL with external 32.768kHz reference<br>5: PLL with external 19.2MHz reference<br>6: Reserved<br>7: Stops the clock and keeps the timing generator in reset")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void Set(GyroAccelRange accelRange, GyroRange gyroRange, GyroClockSource clockSource)
        {
            // Builds the range and clock command from the three enum values. The device confirms
            // with set_resp, which SetRespReveived handles.
            OzPDULineProtocol d = new OzPDULineProtocol();
            d.Command = "set";
            // The enums travel as their numeric values in decimal text, so a 16 g accelerometer
            // range is sent as "acc_range=16". The accelerometer range and clock source are
            // narrowed to byte.
            d.Parameters.Add("acc_range", ((byte)accelRange).ToString());
            // The gyroscope range is sent as int rather than byte, because 500, 1000 and 2000 do
            // not fit in a byte.
            d.Parameters.Add("gyro_range", ((int)gyroRange).ToString());
            d.Parameters.Add("clk_source", ((byte)clockSource).ToString());

            AppendToCommandQ(d);
        }

        /// <summary>
        /// This method processes the response to the set command.
        /// </summary>
        /// <param name="parameters">The parameters (acc_range, gyro_range, clk_source) of the response.</param>
        [OzA_CommandName("Response to Set command")]
        [OzA_Example("c=set_resp&acc_range=16&gyro_range=2000&clk_source=0&id=XnSicK&t=4")]
        [OzA_DeviceParameter_C("set_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "acc_range", Type = "specific bytes", Value = "2, 4, 8, 16", Functionality = "The +/- g range of the accelerometer is set.")]
        [OzA_DeviceParameter(Parameter = "gyro_range", Type = "specific ints", Value = "250, 500, 1000, 2000", Functionality = "The gyroscope to +/- degrees/s speed range is set.")]
        [OzA_DeviceParameter(Parameter = "clk_source", Type = "specific bytes", Value = "0,1,2,3,4,5,6,7", Functionality = "0: Internal oscillator<br>1: PLL with X Gyro reference<br>2: PLL with Y Gyro reference<br>3: PLL with Z Gyro reference<br>4: PLL with external 32.768kHz reference<br>5: PLL with external 19.2MHz reference<br>6: Reserved<br>7: Stops the clock and keeps the timing generator in reset")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetRespReveived(Dictionary<string, string> parameters)
        {
            // These defaults are reported for any field that is missing or rejected. For example,
            // a reply without gyro_range still raises OnSet, with TwoHundredFifty for that field.
            GyroAccelRange accRange = GyroAccelRange.Two;
            GyroRange gyroRange = GyroRange.TwoHundredFifty;
            GyroClockSource clockSource = GyroClockSource.Zero;

            // The three parses share one temp variable and are checked one after another. If one
            // of them throws, the catch below leaves that field and all later fields at their
            // defaults, and OnSet is still raised.
            try
            {
                int temp = 0;
                // A value is taken only if the key exists, parses as an int and passes the
                // Enum.IsDefined check. For the byte-sized fields, the parsed value is narrowed to
                // byte before that check.
                if (parameters.ContainsKey("acc_range") && int.TryParse(parameters["acc_range"], out temp) && Enum.IsDefined(typeof(GyroAccelRange), (byte)temp))
                {
                    // Enum.ToObject converts the parsed integer into the enum type without a
                    // compile-time cast.
                    accRange = (GyroAccelRange)Enum.ToObject(typeof(GyroAccelRange), temp);
                }
                // Unlike the other two fields, the gyroscope range is checked as an int, matching
                // how Set sends it.
                if (parameters.ContainsKey("gyro_range") && int.TryParse(parameters["gyro_range"], out temp) && Enum.IsDefined(typeof(GyroRange), temp))
                {
                    gyroRange = (GyroRange)Enum.ToObject(typeof(GyroRange), temp);
                }
                // The clock source is parsed the same way as the accelerometer range, with the
                // value narrowed to byte for the check.
                if (parameters.ContainsKey("clk_source") && int.TryParse(parameters["clk_source"], out temp) && Enum.IsDefined(typeof(GyroClockSource), (byte)temp))
                {
                    clockSource = (GyroClockSource)Enum.ToObject(typeof(GyroClockSource), temp);
                }
            }
            catch (Exception)
            { }

            // OnSet is raised for every set_resp, whether or not any field parsed. Subscribers
            // therefore cannot tell a reported default from one filled in here.
            CallOnSet(accRange, gyroRange, clockSource);
        }

        /// <summary>
        /// This is a command to ask the microcontroller to send the sensor's values.
        /// After this command has been sent the microcontroller sends you the response.
        /// </summary>
        [OzA_CommandName("GetValue command")]
        [OzA_CommandInfo("Ask sensor values from MPU6050 in real time. You will receive acceleration, gyroscope, angle and temperature values in the response.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=getvalue&id=XnSicK&t=2")]
        [OzA_DeviceParameter_C("getvalue")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void GetInfo()
        {
            // The request carries no parameters. The readings arrive later as getvalue_resp, and
            // the "info" text command in In also ends up here.
            OzPDULineProtocol d = new OzPDULineProtocol();
            d.Command = "getvalue";
            AppendToCommandQ(d);
        }

        /// <summary>
        /// This command tells the computer the result of the earlier <em>GetInfo</em> call, and it also tells what is the result.
        /// </summary>
        /// <param name="parameters">Information about the command (Accelation, Gyroscope, Angle, Temperature) to benchmark.</param>
        [OzA_CommandName("Response to GetValue command")]
        [OzA_CommandInfo("This event shows the acceleration including gravity (m/s2), rotation speed in degrees/s, the actual angles and temperature measured by the MPU6050 chip.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=getvalue_resp&accx=-16.00&accy=-16.00&accz=-16.00&rotx=-2000.00&roty=-2000.00&rotz=-2000.00&angx=-90.00&angy=-90.00&angz=-90.00&temp=-40.00&id=XnaicK&t=5")]
        [OzA_DeviceParameter_C("getvalue_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "accx", Type = "Double", Value = "-156.80 to 156.80<br/>(case of 16g => 16 * 9.80 = 156.80)", Functionality = "Shows the acceleration including gravity in x direction.")]
        [OzA_DeviceParameter(Parameter = "accy", Type = "Double", Value = "-156.80 to 156.80", Functionality = "Shows the acceleration including gravity in y direction.")]
        [OzA_DeviceParameter(Parameter = "accz", Type = "Double", Value = "-156.80 to 156.80", Functionality = "Shows the acceleration including gravity in z direction.")]
        [OzA_DeviceParameter(Parameter = "rotx", Type = "Double", Value = "-2000 to 2000 degrees/s (if set in the highest range)", Functionality = "Show the current rotation speed in X direction of the MPU chip.")]
        [OzA_DeviceParameter(Parameter = "roty", Type = "Double", Value = "-2000 to 2000 degrees/s", Functionality = "Show the current rotation speed in Y direction of the MPU chip.")]
        [OzA_DeviceParameter(Parameter = "rotz", Type = "Double", Value = "-2000 to 2000 degrees/s", Functionality = "Show the current rotation speed in Z direction of the MPU chip.")]
        [OzA_DeviceParameter(Parameter = "angx", Type = "Double", Value = "Full Double range", Functionality = "Degrees. The current angle in X direction of the MPU chip. It is relative to the bootup angle which is 0.")]
        [OzA_DeviceParameter(Parameter = "angy", Type = "Double", Value = "Full Double range", Functionality = "Degrees. The current angle in Y direction of the MPU chip. It is relative to the bootup angle which is 0.")]
        [OzA_DeviceParameter(Parameter = "angz", Type = "Double", Value = "Full Double range", Functionality = "Degrees. The current angle in Z direction of the MPU chip. It is relative to the bootup angle which is 0.")]
        [OzA_DeviceParameter(Parameter = "temp", Type = "Double", Value = "-40.00 to 85.00", Functionality = "Shows the current temperature in celsius. This parameter is optional (use the 'set' command). It can mistake +/- 1%.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void GetInfoRespReceived(Dictionary<string, string> parameters)
        {
            // Every reading starts at 0. A key missing from the reply is therefore reported as 0,
            // not skipped: a reply without temp still raises OnInfoReceived with Temp equal to 0.
            double accx = 0D, accy = 0D, accz = 0D;
            double rotx = 0D, roty = 0D, rotz = 0D;
            double angx = 0D, angy = 0D, angz = 0D;
            double temp = 0D;

            // Each value is parsed with the invariant-culture helper, which matches the device's
            // dot-decimal format such as "-16.00". The return value is ignored, so whatever the
            // helper leaves in the out variable is used.
            if (parameters.ContainsKey("accx")) OzCommonStrings.TryToDoubleInvariant(parameters["accx"], out accx);
            if (parameters.ContainsKey("accy")) OzCommonStrings.TryToDoubleInvariant(parameters["accy"], out accy);
            if (parameters.ContainsKey("accz")) OzCommonStrings.TryToDoubleInvariant(parameters["accz"], out accz);
            if (parameters.ContainsKey("rotx")) OzCommonStrings.TryToDoubleInvariant(parameters["rotx"], out rotx);
            if (parameters.ContainsKey("roty")) OzCommonStrings.TryToDoubleInvariant(parameters["roty"], out roty);
            if (parameters.ContainsKey("rotz")) OzCommonStrings.TryToDoubleInvariant(parameters["rotz"], out rotz);
            if (parameters.ContainsKey("angx")) OzCommonStrings.TryToDoubleInvariant(parameters["angx"], out angx);
            if (parameters.ContainsKey("angy")) OzCommonStrings.TryToDoubleInvariant(parameters["angy"], out angy);
            if (parameters.ContainsKey("angz")) OzCommonStrings.TryToDoubleInvariant(parameters["angz"], out angz);
            if (parameters.ContainsKey("temp")) OzCommonStrings.TryToDoubleInvariant(parameters["temp"], out temp);

            // All ten values are passed on together. The event and the engine message always
            // describe the same reading.
            CallOnInfoReceived(accx, accy, accz, rotx, roty, rotz, angx, angy, angz, temp);
        }

        /// <summary>
        /// This is the event for the auto config.
        /// </summary>
        public event EventHandler<GyroAutoConfEventArgs> OnAutoConf;
        /// <summary>
        /// Wraps the event in GyroAutoConfEventArgs, passing Raise a callback that logs any handler
        /// exception through OzLoggerAdvanced.
        /// </summary>
        private void CallOnAutoConf(uint sampleSize)
        {
            // The lambda sends exceptions to the hardware log source with an event-specific
            // message, so a failing subscriber is reported rather than lost silently.
            OnAutoConf.Raise(this, new GyroAutoConfEventArgs(sampleSize), exception => OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnAutoConf event."));
        }

        /// <summary>
        /// This is the event for the set command.
        /// </summary>
        public event EventHandler<GyroSetEventArgs> OnSet;
        /// <summary>
        /// Packs the parsed or default range and clock values into GyroSetEventArgs before raising
        /// OnSet, with the same exception-logging callback pattern.
        /// </summary>
        private void CallOnSet(GyroAccelRange accRange, GyroRange gyroRange, GyroClockSource clockSource)
        {
            OnSet.Raise(this, new GyroSetEventArgs(accRange, gyroRange, clockSource), exception => OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnSet event."));
        }

        /// <summary>
        /// This is the event for the info command.
        /// </summary>
        public event EventHandler<GyroInfoEventArgs> OnInfoReceived;
        /// <summary>
        /// Raises the typed event first, then, if messaging is enabled, forwards the same values to
        /// the engine as text. Event subscribers are notified even when messaging is off.
        /// </summary>
        private void CallOnInfoReceived(double accx, double accy, double accz, double rotx, double roty, double rotz, double angx, double angy, double angz, double temp)
        {
            OnInfoReceived.Raise(this, new GyroInfoEventArgs(accx, accy, accz, rotx, roty, rotz, angx, angy, angz, temp), exception => OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnInfoReceived event."));

            // MessagingEnabled controls only the text output to the engine. The OnInfoReceived
            // event above has already been raised regardless of it.
            if (MessagingEnabled)
            {
                CallMessageEvent_OnGyroscopeChanged(new OzGyroscopeSensorInfo(accx, accy,
                    accz, rotx, roty, rotz, angx, angy, angz, temp));
            }
        }

        /// <summary>
        /// Builds the help panel. Device is assigned before Init runs, and the panel is returned
        /// already initialized.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            OzGyroscopeSensor_Help g = new OzGyroscopeSensor_Help();
            g.Device = this;
            g.Init();
            return g;
        }

        /// <summary>
        /// Turns the reading into a key=value string joined by "&amp;", using the field names of
        /// the getvalue_resp reply, and sends it out through Out_ToEngine.
        /// </summary>
        private void CallMessageEvent_OnGyroscopeChanged(OzGyroscopeSensorInfo gyroInfo)
        {
            Out_ToEngine(gyroInfo.ToString());
        }

        /// <summary>
        /// This is the overridden method in order to initialize some of the 'special' messages the computer needs to send to the Gyroscope device.
        /// </summary>
        /// <param name="routedEnv">The overridden text.</param>
        public override OzProcResult In(OzMessageDeliveryTask routedEnv)
        {
            // Lowercasing and trimming make the match forgiving, so "  Reset " and "INFO" are
            // treated as "reset" and "info". Any other text goes unchanged to the base class.
            string msg = routedEnv.Message.Text.ToLower().Trim();

            switch (msg)
            {
                // Calibration is started with a fixed sample size of 1000, and processing
                // continues without waiting for auto_conf_resp.
                case "reset":
                    AutoConfigure(1000);
                    return OzProcResult.Continue;

                case "info":
                    {
                        // When the subscriber power is present, the message is passed to its
                        // one-time subscription handler before the getvalue command is queued.
                        // This happens before any reply to that request can arrive.
                        if (PowerHost.HasPower<OzPowerSubscribers>())
                        {
                            PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.ProcessOneTimeSubscribeInput(routedEnv, msg);
                        }
                        // Queues the read request; the values come back asynchronously through
                        // GetInfoRespReceived.
                        GetInfo();
                        return OzProcResult.Continue;
                    }

                default:
                    // Commands not handled here, including anything the base device understands,
                    // are left to the inherited handler.
                    return base.In(routedEnv);
            }
        }

        /// <summary>
        /// This is the overridden method in order to add 2 special commands to the Help.
        /// </summary>
        /// <returns>The full string containing the commands</returns>
        public override string GetHelpMsg()
        {
            // Adds the two text commands handled in In to the inherited help text. It uses HTML
            // line breaks, consistent with the markup shown in this help string.
            return base.GetHelpMsg() +
                    "<B>info</B> - Print info from sensor<BR>\n" +
                    "<B>reset</B> - Calibrates the sensor<BR>\n";
        }

        /// <summary>
        /// This is method to test the Gyroscope's functionality.
        /// </summary>
        /// <returns>Test the Gyroscope device.</returns>
        public override OzGPC GetTestGPC()
        {
            // Reuses the device panel type from InitGUI as the test panel, creating a new instance
            // on every call.
            return new OzGPC_OzGyroscopeSensor(this);
        }
    }
}
