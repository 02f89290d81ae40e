/*
 * Represents a switch device reached over a serial line protocol. It sends setswitch commands that
 * set a pin high or low or to a PWM value, and it treats a setswitch_resp reply as the sign that
 * the device is ready. Text messages reach it through In, which tries the help, system, switch and
 * PWM handlers in turn before the base class. OzGPC_OzSwitchController is its GUI, and
 * OzSwitchControllerConfig supplies the ActiveLow setting used when sending on/off.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon(Switch_Icon, CircuitSymbol = "SwitchControllerCircuitSymbol.svg")]
    [OzA_NiceTypeName("Switch")]
    [OzA_Description(@"Switch controllers can be used to turn devices on or off. They can operate a relay, or they can generate PWM signal.
 The On/off state can be used to turn on or turn off devices through relays, the PWM signal can be used to adjust the signal level, for example
you can set the brightness of a LED or control the speed of a motor. You can learn more about PWM on the Internet. PWM in Ozeki can be adjusted
in absolute numbers or as a percentage.",
        Description100 = "A switch controller can be used to turn devices On or Off or it can be used to generat a PWM signal.")]
    [OzA_FormHeader(DescriptionLabel = "The switch controller allows you to set a digital output high or low. For example you can use it to control relays or leds.")]
    [DataContract(Name = "OzSwitchController", Namespace = "Ozeki")]
    public class OzSwitchController : OzC_DeviceSerial, IOzHelp, IOzMH_SwitchControllerWithPWM, IOzMH_SwitchController, IOzMH
    {
        /// <summary>
        /// Referenced by the class's OzA_Icon attribute as the type icon file.
        /// </summary>
        public const string Switch_Icon = "SwitchControllerTypeIcon.svg";

        /// <summary>
        /// Last level sent by SendSwitchOnOff, after any active-low inversion; only SendSwitchOnOff
        /// sets it.
        /// </summary>
        public bool State { get; private set; }

        /// <summary>
        /// Last PWM value sent, already limited to 0..255; only SendPwmChange sets it.
        /// </summary>
        public int Pwm { get; private set; }

        protected override void CreateDefaultConfig()
        {
            Config = new OzSwitchControllerConfig();
        }

        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzSwitchController(this);
        }
        #region Data

        /// <summary>
        /// Only the command setswitch_resp is accepted: it reports the device ready and returns
        /// true. Any other command is logged as a warning and returns false. An exception while
        /// handling is logged and also returns false rather than propagating.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                if (d.Command == "setswitch_resp")
                {
                    CallOnDeviceReady();
                    return true;
                }

                OzLogger.Log(OzHW.LogSource, LogLevel.Warning,
                    "Switch controller has sent an invalid command. Command: " + d.Command);
                return false;
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(OzHW.LogSource, ex,
                    "Error occurred during data switching. Command: " + d.Command);
                return false;
            }
        }

        /// <summary>
        /// Clamps value into the closed range. For example, LimitToRange(300, 0, 255) gives 255,
        /// (-4, 0, 255) gives 0, and 128 comes back unchanged.
        /// </summary>
        internal static int LimitToRange(int value, int inclusiveMinimum, int inclusiveMaximum)
        {
            if (value < inclusiveMinimum) { return inclusiveMinimum; }
            if (value > inclusiveMaximum) { return inclusiveMaximum; }
            return value;
        }
        #endregion

        #region Commands

        #region OnWelcome

        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome(
            @"The welcome message is the first event the device sends
                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=IqlZci&type=OzSwitchController&pos=2&name=MySwitch&t=3")]
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzSwitchController")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MySwitch")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol data)
        {
            return base.OnWelcome(data);
        }

        #endregion OnWelcome

        #region SendSwitchOnOff

        /// <summary>
        /// Sets the pin of the switch to a constant HIGH or LOW state depending on the state.
        /// </summary>
        /// <param name="state">Boolean value for pin state.<br/>True means HIGH or 1, False means LOW or 0.</param>
        [OzA_CommandName("Switch On/Off command")]
        [OzA_CommandInfo(@"It sets the pin of the switch to a constant HIGH or LOW state.
                            If a PWM signal was set before than this command will disregard it.")]
        [OzA_Example("c=setswitch&state=1&t=0&id=IqlZci")]
        [OzA_DeviceParameter_C("setswitch")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Bool", Value = "0,1",
            Functionality =
                "It is the actual state of the button. 0 means LOW STATE, 1 means HIGH STATE.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SendSwitchOnOff(bool state)
        {
            // Forwards with a null message; On and Off also come through here.
            SendSwitchOnOff(state, null);
        }

        public void SendSwitchOnOff(bool state, OzMessage msg)
        {
            // With ActiveLow set, the requested state is inverted before anything else, so On()
            // sends state=0 and also stores false in State and the log. A config of another type
            // leaves the state as given.
            if (Config is OzSwitchControllerConfig && (Config as OzSwitchControllerConfig).ActiveLow)
                state = !state;
            var value = state ? "1" : "0";
            State = state;

            // Builds, for example, c=setswitch&state=1. The detection log records the same 0 or 1
            // before the pdu is queued with AppendToCommandQ.
            var pdu = new OzPDULineProtocol { Command = "setswitch" };
            pdu.Parameters.Add("state", value);

            this.DetectionLogCache.Add(new OzDetectionLog("state: " + value));
            AppendToCommandQ(pdu);
        }

        /// <summary>
        /// On and Off are shorthands; with ActiveLow, the pin level sent is the opposite of the
        /// name.
        /// </summary>
        public void On() => SendSwitchOnOff(true);

        public void Off() => SendSwitchOnOff(false);

        #endregion

        #region ProcessSwitchOnOffResp

        /// <summary>
        /// Alternative name of ProcessPwmChangeResp
        /// </summary>
        [OzA_CommandName("Response to Switch On/Off command")]
        [OzA_Example("c=setswitch_resp&state=1&pwm=0&id=IqlZci&t=0")]
        [OzA_DeviceParameter_C("setswitch_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Bool", Value = "0,1",
            Functionality =
                "It is the actual state of the button. 0 means LOW STATE, 1 means HIGH STATE.")]
        [OzA_DeviceParameter(Parameter = "pwm", Type = "Ushort", Value = "0-1023", Functionality = "Pulse-width modulation value.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ProcessSwitchOnOffResp(OzPDULineProtocol data)
        {
            // Hands the reply to ProcessPwmChangeResp, since both replies use the setswitch_resp
            // command with state and pwm.
            ProcessPwmChangeResp(data);
        }

        #endregion ProcessSwitchOnOffResp

        #region SendPwmChange

        /// <summary>
        /// Sets the pin of the switch to a custiom PWM state.
        /// </summary>
        /// <param name="pwmDouble">Value for pin's custom PWM state.<br/>0-255 PWM value means a pin state range 0-5 V.</param>
        [OzA_CommandName("PWM change command")]
        [OzA_CommandInfo(@"If this Switch Controller device is connected to a PWM pin than this command can change the PWM value.<br/><br/>
                            If it is connected to a digital pin with no PWM then it will work as a 'Switch On/Off' command.<br/>
                            In this case 0-127 PWM value counts as LOW and 128-255 PWM value counts as HIGH state.<br/><br/>
                            //Please do not use 'state=...' parameter<br/>
                            //since it overwrites the 'pwm=...' parameter.")]
        [OzA_Example("c=setswitch&pwm=204&t=2&id=IqlZci")]
        [OzA_DeviceParameter_C("setswitch")]
        [OzA_DeviceParameter(Parameter = "pwm", Type = "Ushort", Value = "0-1023", Functionality = "Pulse-width modulation value.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SendPwmChange(double pwmDouble)
        {
            // The cast truncates toward zero, so 204.9 becomes 204 and -0.7 becomes 0.
            // LimitToRange then caps the result, so 300 is sent as 255.
            var pwmInt = (int)pwmDouble;
            Pwm = LimitToRange(pwmInt, 0, 255);
            // Only the pwm parameter is sent, with no state, in line with the command's note that
            // state would override pwm.
            var pdu = new OzPDULineProtocol { Command = "setswitch" };
            pdu.Parameters.Add("pwm", Pwm.ToString());
            AppendToCommandQ(pdu);

            // The log records the truncated value before clamping, so a request of 300 logs pwm:
            // 300 while 255 is sent.
            DetectionLogCache.Add(new OzDetectionLog("pwm: " + pwmInt));
        }

        #endregion

        #region ProcessPwmChangeResp

        [OzA_CommandName("Response to PWM change command")]
        [OzA_CommandInfo(@"//The 'state=...' is irrelevant. Only pwm was changed by command.</br>
                            //'pwm=255' is equal to pin set to HIGH (state=1)<br/>
                            //'pwm=0' is equal to pin set to LOW (state=0)")]
        [OzA_Example("c=setswitch_resp&state=0&pwm=204&id=IqlZci&t=2")]
        [OzA_DeviceParameter_C("setswitch_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Bool", Value = "0,1",
            Functionality =
                "It is the actual state of the button. 0 means LOW STATE, 1 means HIGH STATE.")]
        [OzA_DeviceParameter(Parameter = "pwm", Type = "Ushort", Value = "0-1023", Functionality = "Pulse-width modulation value.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ProcessPwmChangeResp(OzPDULineProtocol data)
        {
        }

        #endregion ProcessPwmChangeResp

        #endregion Commands

        #region Device in gui

        public override OzGPC GetHelpGPC()
        {
            // Device is assigned in the initializer, so it is already set when Init runs.
            var lHelp = new OzSwitchController_Help() { Device = this };
            lHelp.Init();
            return lHelp;
        }
        #endregion Device in gui

        #region Device in memory

        protected override void CreatePowers()
        {
            base.CreatePowers();
        }

        #endregion Device in memory

        #region Messages

        /// <summary>
        /// Processing received messages in the following order:<br/>
        /// #1. Help Methods,<br/>
        /// #2. System Messages,<br/>
        /// #3. Switch COntroller Methods w/ or w/o PWM,<br/>
        /// #4. Base Methods.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // The message text is passed as a string to each handler in turn. The first handler
            // that returns Processed ends the search, so text claimed by an earlier handler never
            // reaches the later ones. The PWM handler gets only the text, not the message.
            var cmd = task.Message.Text.ToString();

            // -> OzMH_Help.In
            if (OzMH_Help.In(this, cmd, task.Message) == OzProcResult.Processed) return OzProcResult.Processed;

            // -> OzMH_SystemMessages.In
            if (OzMH_SystemMessages.In(this, cmd, task.Message) == OzProcResult.Processed) return OzProcResult.Processed;

            // -> OzMH_SwitchController.In
            if (OzMH_SwitchController.In(this, cmd, task.Message) == OzProcResult.Processed) return OzProcResult.Processed;
            //-> OzMH_SwitchControllerWithPWM.In
            if (OzMH_SwitchControllerWithPWM.In(this, cmd) == OzProcResult.Processed) return OzProcResult.Processed;

            // -> Base.In
            return base.In(task);
        }

        #region GetHelpMsg

        public override string GetHelpMsg()
        {
            // Appends the switch and PWM handlers' help after the base help text.
            return base.GetHelpMsg() + OzMH_SwitchController.GetHelp() + OzMH_SwitchControllerWithPWM.GetHelp();
        }
        #endregion GetHelpMsg

        #endregion Messages

        public override OzGPC GetTestGPC()
        {
            // Each call returns a new GUI object, as InitGUI does, rather than a stored one.
            return new OzGPC_OzSwitchController(this);
        }
    }
}
