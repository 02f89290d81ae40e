/*
 * Drives an analog sensor on a serial, polled microcontroller. Threshold settings from the config
 * become 'repchange', 'repabove' and 'repbelow' commands, which are queued on connect and again
 * whenever the config changes. DoDataReceived dispatches incoming lines by command. For 'change',
 * 'above' and 'below' events it parses the value, raises the matching C# event and adds a
 * detection log entry. When messaging and the matching flag are on, the value also goes to
 * CallMessageEvent_OnValueChange, which uses previousReading as the last known value and sends the
 * value to the engine either at once or only after its checks pass. A 'read' message from the
 * engine requests a fresh measurement.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.Base;
using A = Ozeki.Base.Attributes.OzA;

namespace Ozeki
{
    [DataContract(Name = "OzAnalogSensor", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Analog Sensor")]
    [OzA_Icon(AnalogSensor_Icon)]
    [OzA_Description(Analog_desc, Description100 = Analog_desc100)]
    [OzA_FormHeader(DescriptionLabel = "Read an analog value from a sensor. Configure when should messages be sent.")]
    public class OzAnalogSensor : OzDeviceSerialPolling, IOzHelp
    {
        /// <summary>
        /// Raised from CallOnSigValueChanged after a 'change' event from the device. Any exception
        /// the Raise helper reports for a handler is logged.
        /// </summary>
        public event EventHandler<OzSensorValueChangedArgs> OnSignificantValueChanged;
        /// <summary>
        /// Raised for 'above' events and 'below' events respectively, in the same way as
        /// OnSignificantValueChanged.
        /// </summary>
        public event EventHandler<OzSensorValueChangedArgs> OnAboveValueChanged;
        public event EventHandler<OzSensorValueChangedArgs> OnBelowValueChanged;

        /// <summary>
        /// These texts must be constants because they are used as attribute arguments on the class.
        /// </summary>
        public const string Analog_desc = @"Analog Sensors can sense multiple analog signals and convert them to digital numbers with the help of an integrated ADC converter.
                        ADC converters are analog to digital converters. You can learn more about ADC conversion on the internet.
                        You can use or analyze these digital numbers later on. 0 to 5V is represented by numbers from 0 to 1023.
                        You can read multiple sensors by adding multiple analog pins to your programcode.";

        public const string Analog_desc100 = "Measure signals coming from analog sensors and convert them into digital numbers using the ADC converter.";

        public const string AnalogSensor_Icon = "AnalogSensorControllerTypeIcon.svg";

        /// <summary>
        /// Last measured value used by the message checks. double.MaxValue, set in init, marks that
        /// no reading has been seen yet.
        /// </summary>
        private double previousReading;

        /// <summary>
        /// Returns true when the command is recognised and handled. Returns false for unknown
        /// commands and when a handler throws, and both cases are logged with the command name.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                switch (d.Command)
                {
                    // Replies to a measurement request are handled by RequestMeasurement_Resp.
                    case "getvalue_resp":
                        RequestMeasurement_Resp(d);
                        return true;
                    // Passed to SetThreshold_Resp, whose body is empty.
                    case "repchange_resp":
                        SetThreshold_Resp(d);
                        return true;
                    case "change":
                        SignificantValueChange(d);
                        return true;
                    // Above and below acknowledgements are accepted with no further processing, so
                    // they are not logged as invalid.
                    case "repabove_resp":
                        return true;
                    case "above":
                        AboveChange(d);
                        return true;
                    case "repbelow_resp":
                        return true;
                    case "below":
                        BelowChange(d);
                        return true;
                    default:
                        OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Analog sensor has sent an invalid command. Command: " + d.Command);
                        return false;
                }
            }
            catch (Exception e)
            {
                // Any exception from a handler is logged together with the command and turned into
                // a false result.
                OzLoggerAdvanced.LogException(OzHW.LogSource, e, "Error occured during data switching. Command: " + d.Command);
                return false;
            }
        }

        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome(@"The welcome message is the first event the device sends
                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=knRJ67&type=OzAnalogSensor&pos=2&name=MyAnalogSensor&t=3")]
        [OzA_DeviceParameter_Welcome()]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzAnalogSensor")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyAnalogSensor")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol d)
        {
            return base.OnWelcome(d);
        }

        [OzA_CommandName("repchange command")]
        [OzA_CommandInfo(@"Set the threshold compared to the last measured value, so a 'sigValueChange' event is sent every time it passes the threshold in 
            one of the directions. If it is set to 0 it is turned off.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=repchange&value=5&id=knRJ67&t=2")]
        [OzA_DeviceParameter_C("repchange")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Int", Value = "0-1023", Functionality = "The set measurement threshold value compared to the last 'getValue_resp' event.")]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        public virtual void SetThreshold(double value)
        {
            OzPDULineProtocol pdu = new OzPDULineProtocol();
            pdu.Command = "repchange";
            pdu.Parameters.Add("value", value.FromDoubleInvariant());
            this.AppendToCommandQ(pdu);
        }

        [OzA_CommandName("Response to repchange command")]
        [OzA_CommandInfo("Responds if the threshold value has been set.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=repchange_resp&value=5&id=knRJ67&t=4")]
        [OzA_DeviceParameter_C("repchange_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Int", Value = "0-1023", Functionality = "The measurement threshold value has been set.")]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        public virtual void SetThreshold_Resp(OzPDULineProtocol d)
        {
            // nothing to do yet
        }

        [OzA_CommandName("Event activated by repchange command")]
        [OzA_CommandInfo(@"This event is called if the signal value has changed more then the threshold set with the 'setthreshold' command. 
            This event can show the current value of the OzAnalogDevice.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=change&value=112&id=knRJ67&t=5")]
        [OzA_DeviceParameter_C("change", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Int", Value = "0-1023", Functionality = "The current value of the pin. It is the value measured after it has passed the threshold.")]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        public void SignificantValueChange(OzPDULineProtocol d)
        {
            if (d.Parameters.ContainsKey("value"))
            {
                double reading = d.Parameters["value"].ToDoubleInvariant();
                this.CallOnSigValueChanged(reading);
                this.DetectionLogCache.Add(new OzDetectionLog("value: " + reading.ToString()));
            }
        }

        [OzA_CommandName("repabove command")]
        [OzA_CommandInfo(@"Set the threshold compared to the last measured value, so an 'above' event is sent every time it passes the threshold in 
            one of the directions. If it is set to 0 it is turned off.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=repabove&value=5&id=knRJ67&t=2")]
        [OzA_DeviceParameter_C("repabove")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Int", Value = "0-1023", Functionality = "The set measurement threshold value compared to the last 'getValue_resp' event.")]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        public void SetAbove(double value)
        {
            OzPDULineProtocol pdu = new OzPDULineProtocol();
            pdu.Command = "repabove";
            pdu.Parameters.Add("value", value.FromDoubleInvariant());
            this.AppendToCommandQ(pdu);
        }

        [OzA_CommandName("Response to repabove command")]
        [OzA_CommandInfo("Responds if the threshold value has been set.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=repabove_resp&value=5&id=knRJ67&t=4")]
        [OzA_DeviceParameter_C("repabove_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "threshold", Type = "Int", Value = "0-1023", Functionality = "The measurement threshold value has been set.")]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        public void SetAbove_Resp(OzPDULineProtocol d)
        {
            // nothing to do yet
        }

        [OzA_CommandName("Event activated by repabove command")]
        [OzA_CommandInfo(@"This event is called if the signal value has changed more then the threshold set with the 'setthreshold' command. 
            This event can show the current value of the OzAnalogDevice.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=above&value=112&id=knRJ67&t=5")]
        [OzA_DeviceParameter_C("above", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Int", Value = "0-1023", Functionality = "The current value of the pin. It is the value measured after it has passed the threshold.")]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        public void AboveChange(OzPDULineProtocol d)
        {
            if (d.Parameters.ContainsKey("value"))
            {
                double reading = d.Parameters["value"].ToDoubleInvariant();
                this.CallOnAboveValueChanged(reading);
                this.DetectionLogCache.Add(new OzDetectionLog("above: " + reading.ToString()));
            }
        }

        [OzA_CommandName("repbelow command")]
        [OzA_CommandInfo(@"Set the threshold compared to the last measured value, so a 'below' event is sent every time it passes the threshold in 
            one of the directions. If it is set to 0 it is turned off.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=repbelow&value=5&id=knRJ67&t=2")]
        [OzA_DeviceParameter_C("repbelow")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Int", Value = "0-1023", Functionality = "The set measurement threshold value compared to the last 'getValue_resp' event.")]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        public void SetBelow(double value)
        {
            OzPDULineProtocol pdu = new OzPDULineProtocol();
            pdu.Command = "repbelow";
            pdu.Parameters.Add("value", value.FromDoubleInvariant());
            this.AppendToCommandQ(pdu);
        }

        [OzA_CommandName("Response to repbelow command")]
        [OzA_CommandInfo("Responds if the threshold value has been set.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=repbelow_resp&threshold=5&id=knRJ67&t=4")]
        [OzA_DeviceParameter_C("repbelow_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Int", Value = "0-1023", Functionality = "The measurement threshold value has been set.")]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        public void SetBelow_Resp(OzPDULineProtocol d)
        {
            // nothing to do yet
        }

        [OzA_CommandName("Event activated by repbelow command")]
        [OzA_CommandInfo(@"This event is called if the signal value has changed more then the threshold set with the 'setthreshold' command. 
            This event can show the current value of the OzAnalogDevice.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=below&value=112&id=knRJ67&t=5")]
        [OzA_DeviceParameter_C("below", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Int", Value = "0-1023", Functionality = "The current value of the pin. It is the value measured after it has passed the threshold.")]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        public void BelowChange(OzPDULineProtocol d)
        {
            if (d.Parameters.ContainsKey("value"))
            {
                double reading = d.Parameters["value"].ToDoubleInvariant();
                this.CallOnBelowValueChanged(reading);
                this.DetectionLogCache.Add(new OzDetectionLog("below: " + reading.ToString()));
            }
        }

        /// <summary>
        /// Typed view of the base config. The getter's cast holds because CreateDefaultConfig
        /// installs an OzAnalogSensorConfig. The setter only accepts that type.
        /// </summary>
        [DataMember]
        [OzA_Form("Config", TabPage = "General")]
        public OzAnalogSensorConfig Config
        {
            get { return (OzAnalogSensorConfig)base.Config; }
            set { base.Config = value; }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzAnalogSensorConfig();
        }

        /// <summary>
        /// The conf argument is not read, and the thresholds come from this.Config. Measurement is
        /// stopped before the threshold commands are queued and started again afterwards.
        /// </summary>
        protected override void ConfigUpdated(OzConf_C conf)
        {
            this.StopMeasurement();
            this.ConfigureMicroController();
            this.StartMeasurement();
        }

        /// <summary>
        /// Each threshold is queued only when its flag is on and the threshold is not negative. For
        /// example, MessageIfAbove=true with AboveThreshold=700 queues 'repabove' with value 700,
        /// while AboveThreshold=-1 queues nothing.
        /// </summary>
        private void ConfigureMicroController()
        {
            if (Config.MessageIfSignificantChange && Config.SignificantChangeThreshold >= 0)
            {
                this.SetThreshold(Config.SignificantChangeThreshold);
            }

            if (Config.MessageIfAbove && Config.AboveThreshold >= 0)
            {
                this.SetAbove(Config.AboveThreshold);
            }

            if (Config.MessageIfBelow && Config.BelowThreshold >= 0)
            {
                this.SetBelow(Config.BelowThreshold);
            }
        }

        /// <summary>
        /// Threshold commands are placed on the command queue before base.PerformConnect runs.
        /// </summary>
        protected override void PerformConnect()
        {
            ConfigureMicroController();
            base.PerformConnect();
        }

        /// <summary>
        /// base.init runs first. previousReading is then reset to the 'no reading yet' sentinel.
        /// </summary>
        protected override void init()
        {
            base.init();
            previousReading = double.MaxValue;
        }

        /// <summary>
        /// The caller's reportAsMessage is replaced by Config.MessageOnEveryPoll, so only the
        /// config decides whether a polled value is reported as a message.
        /// </summary>
        protected override void CallOnValueChanged(object value, bool reportAsMessage)
        {
            base.CallOnValueChanged(value, this.Config.MessageOnEveryPoll);
        }

        /// <summary>
        /// Raises the C# event first, then forwards the value to the message pipeline only if
        /// messaging is enabled and MessageIfSignificantChange is set. The two steps are
        /// independent, so subscribers are notified even when messaging is off.
        /// </summary>
        private void CallOnSigValueChanged(double value)
        {
            OnSignificantValueChanged.Raise(this, new OzSensorValueChangedArgs(value), (exception) =>
            {
                OzLoggerAdvanced.LogException(this.M.LogSource, exception, "Error occured during SignificantValueChanged event");
            });

            if (this.MessagingEnabled && Config.MessageIfSignificantChange)
                this.CallMessageEvent_OnValueChange(value);

        }

        /// <summary>
        /// Same pattern for 'above': the event always fires, and the message is forwarded only with
        /// MessagingEnabled and MessageIfAbove.
        /// </summary>
        private void CallOnAboveValueChanged(double value)
        {
            OnAboveValueChanged.Raise(this, new OzSensorValueChangedArgs(value), (exception) =>
            {
                OzLoggerAdvanced.LogException(this.M.LogSource, exception, "Error occured during OnAboveValueChanged event");
            });

            if (this.MessagingEnabled && Config.MessageIfAbove)
                this.CallMessageEvent_OnValueChange(value);

        }

        /// <summary>
        /// Same pattern for 'below': the event always fires, and the message is forwarded only with
        /// MessagingEnabled and MessageIfBelow.
        /// </summary>
        private void CallOnBelowValueChanged(double value)
        {
            OnBelowValueChanged.Raise(this, new OzSensorValueChangedArgs(value), (exception) =>
            {
                OzLoggerAdvanced.LogException(this.M.LogSource, exception, "Error occured during OnBelowValueChanged event");
            });

            if (this.MessagingEnabled && Config.MessageIfBelow)
                this.CallMessageEvent_OnValueChange(value);

        }

        /// <summary>
        /// Builds the help page for this sensor. Device is assigned before Init is called.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            OzAnalogSensor_Help help = new OzAnalogSensor_Help();
            help.Device = this;
            help.Init();
            return help;
        }

        /// <summary>
        /// Only the exact, case-sensitive text 'read' is handled here; anything else, such as
        /// 'Read', falls through to base.In. For 'read', the task is first passed to the
        /// subscription manager's one-time subscribe processing when the subscribers power is
        /// present. A measurement is then requested and Success is returned without waiting for the
        /// device's reply.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask messageDeliveryTask)
        {
            string messageText = messageDeliveryTask.ContentAsString;

            if (messageText == "read")
            {
                if (this.PowerHost.HasPower<OzPowerSubscribers>())
                {
                    this.PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.ProcessOneTimeSubscribeInput(messageDeliveryTask, messageText);
                }
                this.RequestMeasurement();
                return OzProcResult.Success;
            }
            else
            {
                return base.In(messageDeliveryTask);
            }
        }

        /// <summary>
        /// Adds the 'read' entry to the base help HTML, matching the only message text handled in
        /// In.
        /// </summary>
        public override string GetHelpMsg()
        {
            return base.GetHelpMsg() + "<B>read</B><BR>\r\n";
        }

        /// <summary>
        /// Parses the value's ToString text. A value that cannot be parsed is logged and dropped
        /// before previousReading is touched.
        /// </summary>
        protected override void CallMessageEvent_OnValueChange(object value)
        {
            double measurement;

            if (!value.ToString().TryToDoubleInvariant(out measurement))
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Error, "Invalid value received from sensor: '" + value.ToString() + "'");
                return;
            }

            // On the first reading after init, the sentinel is replaced, so the checks below see
            // the previous value equal to the current one. For example, a first value of 512 sets
            // previousReading to 512.
            if (previousReading == double.MaxValue)
            {
                previousReading = measurement;
            }

            // With ReportImmediately on, which is the config default, every value that reaches
            // this point is sent to the engine. In that case previousReading is set only by the
            // first-reading step above.
            if (Config.ReportImmediately)
            {
                base.Out_ToEngine(measurement.FromDoubleInvariant());
            }
            else
            {
                // The checks run in the order poll, above, below, and && stops at the first one
                // that returns true. The significant-change check runs only when all three return
                // false. previousReading is updated afterwards, so the next call compares against
                // this value.
                if (!messageOnEveryPoll(measurement) && !messageIfAbove(measurement) && !messageIfBelow(measurement))
                {
                    messageIfSignificantChange(measurement);
                }

                previousReading = measurement;
            }
        }

        /// <summary>
        /// Both the test panel and the device GUI are new OzGPC_AnalogSensorTest instances, and
        /// each subscribes to this sensor's events until it is disposed.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            return new OzGPC_AnalogSensorTest(this);
        }

        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_AnalogSensorTest(this);
        }
    }
}
