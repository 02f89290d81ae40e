/*
 * Drives a two-motor L298N controller over the line protocol. Outgoing set, stop and threshold
 * commands are built as OzPDULineProtocol PDUs and queued with AppendToCommandQ. The device's
 * *_resp replies come back through DoDataReceived, which only marks the device ready. Text routed
 * in through In is tried in a fixed order: on (both motors at 50), off (stop), one speed for both
 * motors, then a comma-separated pair of speeds. OnWelcome and the empty Process*Resp methods
 * carry documentation attributes for the help pages, and GetHelpGPC, InitGUI and GetTestGPC build
 * the panels.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ozeki
{
    [OzA_NiceTypeName("DC Motor")]
    [OzA_Description("DC motors can be controlled by the L298N DC motor driver IC, which is connected to your microcontroller.\r\n" +
                        "                        L298Ns can control up to 2 DC motors. You can easily add motors through the program code.\r\n" +
                        "                        You can set DC motor speed by changing the duty-cycle of each PWM signal.\r\n" +
                        "                        The PWM is a square-wave signal which has two parameters: frequency and duty-cycle.\r\n" +
                        "                        If a PWM signal's duty-cycle is 100% than the motor spins with maximum rpm. In case of 0% the motor will stop.\r\n" +
                        "                        Motor speed and direction in your Ozeki software can be changed on each motor with the motor's\r\n" +
                        "                        own adjustable slide bar from -100% to 100%. If the slide crosses 0 than the motor will change spin direction.",
    Description100 = "L298N DC motor controllers can be wired to microcontrollers, so you can set spin direction and speed.")]
    [OzA_Icon("DCMotorControllerL298NTypeIcon.svg", CircuitSymbol = "DCMotorControllerL298NCircuitSymbol.svg")]
    [DataContract(Name = "OzDCMotorControllerL298N", Namespace = "Ozeki")]
    public class OzDCMotorControllerL298N : OzC_DeviceSerial, IOzHelp
    {
        /// <summary>
        /// Matches the icon file named in the class's OzA_Icon attribute, so keep the two in step
        /// when renaming the icon.
        /// </summary>
        public const string DCMotorControllerL298N_icon = "DCMotorControllerL298NTypeIcon.svg";

        /// <summary>
        /// Supplies an OzDCMotorControllerL298NDeviceConfig as this device's default Config.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzDCMotorControllerL298NDeviceConfig();
        }
        /// <summary>
        /// Editing panel for this device; GetTestGPC builds a new instance of the same panel type.
        /// </summary>
        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzDCMotorControllerL298N(this);
        }
        /// <summary>
        /// Each of the four *_resp commands only calls CallOnDeviceReady and returns true, and no
        /// reply parameter such as speedA or value is read. An exception while handling is logged
        /// and turned into false instead of propagating.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                switch (d.Command)
                {
                    case "set_resp":
                        CallOnDeviceReady();
                        return true;

                    case "stop_resp":
                        CallOnDeviceReady();
                        return true;

                    case "setminthreshold_resp":
                        CallOnDeviceReady();
                        return true;

                    case "setmaxthreshold_resp":
                        CallOnDeviceReady();
                        return true;
                }
                // Reached only when the command matched no case, since every case returns.
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "DCMotorControllerL298N has sent an invalid command. Command: " + d.Command);
                return false;
            }
            catch (Exception)
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occurred during data switching. Command: " + d.Command);
                return false;
            }
        }

        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome("The welcome message is the first event the device sends\r\n" +
                                                    "                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=IqlZci&type=OzDCMotorControllerL298N&pos=2&name=MyDCmotors&t=3")]
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzDCMotorControllerL298N")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyDCmotors")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol data)
        {
            // Adds nothing to the base welcome handling; this override only carries the
            // documentation attributes above.
            return base.OnWelcome(data);
        }

        [OzA_CommandName("Set command")]
        [OzA_CommandInfo("With this command you can determine the torque of the motor. The torque is given in percentage. Negative torque means reverse spinning.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("//Starts the motor and instantly sets the speed to 30.05 <br />" +
        "c=set&speed=30.05&t=0&id=IqlZci <br /><br />" +
        "//Changes speed with 10%/sec <br />" +
        "c=set&speed=60.00&accel=10.00&t=0&id=IqlZci")]
        [OzA_DeviceParameter_C("set")]
        [OzA_DeviceParameter(Parameter = "speedA", Type = "Double",
                    Value = "-100.00 to +100.00",
                    Functionality = "Determines the torque percentage of the A motor.")]
        [OzA_DeviceParameter(Parameter = "speedB", Type = "Double",
                            Value = "-100.00 to +100.00",
                            Functionality = "Determines the torque percentage of the B motor.")]
        [OzA_DeviceParameter(Parameter = "accel", Type = "Double",
                    Value = "0 to +100.00",
                    Functionality = "Determines the speed percentage change/sec of the motor. It's a fully optional parameter. If not given, the speed change will be instant. Instant change can be unhealthy for the motor.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SendSet(double speed, double accel = -1)
        {
            // Sends the one speed to both motors, e.g. SendSet(30) queues speedA=30.00 and
            // speedB=30.00 with no accel.
            SendSet(speed, speed, accel);
        }
        /// <summary>
        /// An accel of -1 means no accel parameter. Only that exact value omits it, so any other
        /// negative number is still sent.
        /// </summary>
        public void SendSet(double speedA, double speedB, double accel = -1)
        {
            OzPDULineProtocol r = new OzPDULineProtocol
            {
                Command = "set"
            };
            // Fixed two-decimal invariant formatting turns 30.049 into "30.05", with a dot as the
            // separator whatever the machine's culture.
            r.Parameters.Add("speedA", speedA.ToString("0.00", CultureInfo.InvariantCulture));
            r.Parameters.Add("speedB", speedB.ToString("0.00", CultureInfo.InvariantCulture));
            if (accel != -1)
            {
                r.Parameters.Add("accel", accel.ToString("0.00", CultureInfo.InvariantCulture));
            }
            // Queued, not written at once; the set_resp reply is handled by the matching case in
            // DoDataReceived.
            AppendToCommandQ(r);
        }

        [OzA_CommandName("Response to Set command")]
        [OzA_CommandInfo("Responds after the speed is reached. If the 'accel' is not sent back, it means that the speed was reached instantly.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("//Starts the motor and instantly sets the speed to 30.05 - response <br />" +
        "c=set_resp&speed=30.05&t=3&id=IqlZci <br /><br />" +
        "//Changes speed with 10%/sec - response <br />" +
        "c=set_resp&speed=60.00&accel=10.00&t=1&id=IqlZci")]
        [OzA_DeviceParameter_C("set_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "speedA", Type = "Double",
            Value = "-100.00 to +100.00",
            Functionality = "Responds the torque of the motor A.")]
        [OzA_DeviceParameter(Parameter = "speedB", Type = "Double",
            Value = "-100.00 to +100.00",
            Functionality = "Responds the torque of the motor B.")]
        [OzA_DeviceParameter(Parameter = "accel", Type = "Double",
            Value = "0 to +100.00",
            Functionality = "Shows the speed percentage change/sec of the motor. If the speed was set instant then there is no accel parameter.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ProcessSetResp() { }


        [OzA_CommandName("Stop command")]
        [OzA_CommandInfo("Stops the motor instantly.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("//Stops the motor<br />" +
        "c=stop&t=0&id=IqlZci")]
        [OzA_DeviceParameter_C("stop")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SendStop()
        {
            OzPDULineProtocol r = new OzPDULineProtocol
            {
                Command = "stop"
            };
            // A stop PDU carries no parameters of its own; t and id in the documented example are
            // not added here.
            AppendToCommandQ(r);
        }

        [OzA_CommandName("Response to stop command")]
        [OzA_CommandInfo("Responds instantly.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("//Stops the motor - response<br />" +
        "c=stop_resp&t=0&id=IqlZci")]
        [OzA_DeviceParameter_C("stop_resp", "Identifies the response.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ProcessStopResp() { }

        [OzA_CommandName("Set Min Threshold command")]
        [OzA_CommandInfo("Sets the mininmum threshold value of the motor.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setminthreshold&value=10&t=0&id=IqlZci")]
        [OzA_DeviceParameter_C("setminthreshold")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Double",
            Value = "-100.00 to +100.00",
            Functionality = "Value of the min threshold.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SendMinThreshold(string value)
        {
            OzPDULineProtocol r = new OzPDULineProtocol
            {
                Command = "setminthreshold"
            };
            // The string is added as given, without the invariant two-decimal formatting SendSet
            // applies to its numbers.
            r.Parameters.Add("value", value);
            AppendToCommandQ(r);
        }

        [OzA_CommandName("Response to Set Min Threshold command")]
        [OzA_CommandInfo("Responds instantly.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setminthreshold_resp&value=10&t=1&id=IqlZci")]
        [OzA_DeviceParameter_C("setminthreshold_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Double",
            Value = "-100.00 to +100.00",
            Functionality = "Value of the min threshold.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ProcessSetMinThresholdResp() { }

        [OzA_CommandName("Set Max Threshold command")]
        [OzA_CommandInfo("Sets the maximum threshold value of the motor.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setmaxthreshold&value=90&t=0&id=IqlZci")]
        [OzA_DeviceParameter_C("setmaxthreshold")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Double",
            Value = "-100.00 to +100.00",
            Functionality = "Value of the max threshold.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SendMaxThreshold(string value)
        {
            OzPDULineProtocol r = new OzPDULineProtocol
            {
                Command = "setmaxthreshold"
            };
            // Same as SendMinThreshold apart from the command name.
            r.Parameters.Add("value", value);
            AppendToCommandQ(r);
        }

        [OzA_CommandName("Response to Set Max Threshold command")]
        [OzA_CommandInfo("Responds instantly.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setmaxthreshold_resp&value=90&t=1&id=IqlZci")]
        [OzA_DeviceParameter_C("setmaxthreshold_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Double",
            Value = "-100.00 to +100.00",
            Functionality = "Value of the max threshold.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ProcessSetMaxThresholdResp() { }

        /// <summary>
        /// Help panel bound to this device; Device is assigned before Init is called.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            OzDCMotorControllerL298NHelp gpc = new OzDCMotorControllerL298NHelp();
            gpc.Device = this;
            gpc.Init();

            return gpc;
        }
        protected override void CreatePowers()
        {
            base.CreatePowers();
        }
        /// <summary>
        /// The first interpretation that matches wins; anything unmatched goes to base.In. Patterns
        /// run through Regex.Match ignoring case, so a pattern without anchors also matches inside
        /// longer text.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask routedEnv)
        {
            string msg = routedEnv.Message.Text.ToString();
            double value;

            foreach (string pattern in OzMH_SwitchController.OnPatterns)
            {
                Match m = Regex.Match(msg, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    // On runs both motors at 50 and omits accel.
                    SendSet(50, 50, -1); //accel is omitted in this case
                    return OzProcResult.Processed;
                }
            }
            foreach (string pattern in OzMH_SwitchController.OffPatterns)
            {
                Match m = Regex.Match(msg, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    SendStop();
                    return OzProcResult.Processed;
                }
            }
            // NumberStyles.Float allows a sign, a decimal point and an exponent but no thousands
            // separator. So "30" or "-12.5" is handled here, while "30,-30" fails and falls
            // through to the pair branch.
            if (double.TryParse(msg, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                SendSet(value);
                return OzProcResult.Processed;
            }
            // A string holding a comma splits into at least two parts, so array[1] always exists.
            // Fields after the second are not inspected, e.g. "20,30,40" sends speedA 20 and
            // speedB 30.
            if (msg.Contains(","))
            {
                string[] array = msg.Split(',');
                double val1;
                double val2;
                // Both parts must parse, or nothing is sent and the message goes on to the base
                // handler.
                if (double.TryParse(array[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out val1) && OzCommonStrings.TryToDoubleInvariant(array[1].Trim(), out val2))
                {
                    SendSet(val1, val2, -1);
                    return OzProcResult.Processed;
                }
            }
            return base.In(routedEnv);
        }
        /// <summary>
        /// Extends the base help with the four message forms that In accepts.
        /// </summary>
        public override string GetHelpMsg()
        {
            return base.GetHelpMsg() +
                "<B>on</B> - Turn the motor on<BR>\n" +
                "<B>off</B> - Turn the motor off<BR>\n" +
                "<B>-100 to 100</B> - Speed of both motors<BR>\n" +
                "<B>-100 to 100, -100 to 100</B> - Speed of motors <BR>"
                ;
        }
        public override OzGPC GetTestGPC()
        {
            return new OzGPC_OzDCMotorControllerL298N(this);
        }
    }
}
