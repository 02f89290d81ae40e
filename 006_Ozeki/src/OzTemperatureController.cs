/*
 * Drives a heater device over a line-based PDU protocol. Set-points, heater-info subscriptions and
 * measurement requests are queued as commands, and the device's replies come back through
 * DoDataReceived. Every reading goes to CallOnHeaterInfo. That method compares the reading with
 * the stored set-point and raises the above, below and reached events, each at most once until the
 * event flags are cleared. A timer created in Init can also poll for readings, sending a new
 * request only after the previous getvalue_resp has arrived. Engine messages reach the same
 * operations through In: "reporton", "reportoff", "read" or a bare number, which becomes a
 * set-point.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;
using System.Linq;
using System.IO.Ports;



namespace Ozeki
{
    /// <summary>
    /// The attribute texts are the same strings as the Desc and Desc100 constants below, so a
    /// wording change has to be made in both places.
    /// </summary>
    [OzA_NiceTypeName("Temperature")]
    [OzA_Description(@"Temperature can be measured and set so you can build and control your own thermostat. For example you can heat up
                        a 3D printer extruder head with a PID controller algorithm to a desired value. The measured temperature can be received by
                        your Ozeki software as events. The timeframe of the events can be set in milliseconds.<br/><br/>NTC thermistors are suggested for measuring and setting temperature.
                        You can learn more about PID controllers and NTC thermistors on the internet.", Description100 = "Temperature controllers can measure and conrol temperature with a built in configurable PID controller.")]
    [OzA_Icon("TemperatureControllerTypeIcon.svg", CircuitSymbol = "TemperatureControllerCircuitSymbol.svg")]
    [DataContract(Name = "OzTemperatureController", Namespace = "Ozeki")]
    public class OzTemperatureController
        : OzAnalogSensor,
        IOzHelp
    {
        public const string TemperatureController_Icon = "TemperatureControllerTypeIcon.svg";
        public const string Desc = @"Temperature can be measured and set so you can build and control your own thermostat. For example you can heat up
                        a 3D printer extruder head with a PID controller algorithm to a desired value. The measured temperature can be received by
                        your Ozeki software as events. The timeframe of the events can be set in milliseconds.<br/><br/>NTC thermistors are suggested for measuring and setting temperature.
                        You can learn more about PID controllers and NTC thermistors on the internet.";

        public const string Desc100 = "Temperature controllers can measure and conrol temperature with a built in configurable PID controller.";

        /// <summary>
        /// Holds the latest reading, and SetTemp_Resp also writes the echoed set-point into it. The
        /// same instance is handed to every event raised from a reading.
        /// </summary>
        public OzTemperature LastKnownTemperature = new OzTemperature(0);

        /// <summary>
        /// Mirrors whether heater-info reporting or polling is on; TurnHeaterInfoOn and
        /// TurnHeaterInfoOff send their command only when this value actually changes.
        /// </summary>
        bool _heaterInfoOn = false;

        /// <summary>
        /// The flags start true, so no above, below or reached event fires until ClearEventFlags
        /// runs, usually through SetTemperature. Each flag is set again when its event fires.
        /// </summary>
        bool EventFlagAbove = true;
        bool EventFlagBelow = true;
        bool EventFlagReached = true;

        /// <summary>
        /// Unknown until the first reading after ClearEventFlags; that reading sets Heating if it
        /// is below the set-point, otherwise Cooling.
        /// </summary>
        public enum HeatDirection
        {
            Heating,
            Cooling,
            Unknown
        }

        HeatDirection _heatDirection = HeatDirection.Unknown;
        /// <summary>
        /// Starts true so the first poll tick sends a request; it goes false while a poll is
        /// outstanding and returns to true when getvalue_resp arrives.
        /// </summary>
        bool _isGetTempReceived = true;

        /// <summary>
        /// Variable to store desired Temperature
        /// </summary>
        OzTemperature desiredTemperature;

        /// <summary>
        /// Init sets these tolerances to 15 for reached and 10 for above and below; they stay null
        /// until then.
        /// </summary>
        public OzTemperature TemperatureReachedTolerance;

        public OzTemperature TemperatureAboveTolerance;

        public OzTemperature TemperatureBelowTolerance;

        /// <summary>
        /// Raised with LastKnownTemperature after the device confirms a set-point.
        /// </summary>
        public event EventHandler<OzHeaterEventArgs> OnTemperatureSet;
        public event EventHandler<OzHeaterEventArgs> OnTemperatureWentAbove;
        public event EventHandler<OzHeaterEventArgs> OnTemperatureWentBelow;
        public event EventHandler<OzHeaterEventArgs> OnTemperatureReached;

        /// <summary>
        /// Raised for every reading, whether or not a set-point exists.
        /// </summary>
        public event EventHandler<OzHeaterEventArgs> OnHeaterInfoReceived;

        public enum HeaterState
        {
            HeaterOff,
            HeaterOn
        }

        /// <summary>
        /// Builds the device view; GetTestGPC returns the same control type.
        /// </summary>
        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzTemperatureController(this);
        }

        protected sealed override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            // LastKnownTemperature is rebuilt at 0 only for a new device, and only if it is
            // missing.
            if (createAction == OzCreateAction.OnCreate && LastKnownTemperature == null)
            {
                LastKnownTemperature = new OzTemperature(0);
            }
        }

        public bool HeaterInfo
        {
            get { return _heaterInfoOn; }
            // Setting true starts polling every 2000 ms, which also turns reporting on; setting
            // false turns reporting off and stops the timer.
            set { enableTemperaturePolling(value); }
        }

        /// <summary>
        /// Re-arms the above, below and reached events and makes the next reading choose the heat
        /// direction again.
        /// </summary>
        public void ClearEventFlags()
        {
            // Tells the next SetTemperature call that the flags were already cleared, so it does
            // not clear them a second time.
            eventsWereReset = true;
            _heatDirection = HeatDirection.Unknown;
            EventFlagAbove = false;
            EventFlagBelow = false;
            EventFlagReached = false;
        }

        private void enableTemperaturePolling(bool value)
        {
            if (value)
                TurnOnTemperaturePolling(2000);
            else
                TurnHeaterInfoOff();
        }

        /// <summary>
        /// Sends a set-point of 0 and then stops reporting and polling. The queue can then hold
        /// setheaterinfo state=1, settemp temp=0 and setheaterinfo state=0, in that order.
        /// </summary>
        public void TurnHeaterOff()
        {
            SetTemperature(new OzTemperature(0), true);
            TurnHeaterInfoOff();
        }

        /// <summary>
        /// Set by ClearEventFlags and consumed by the next SetTemperature.
        /// </summary>
        bool eventsWereReset = false;

        /// <summary>
        /// Sends each known reply to its handler and every other command to the base class. Any
        /// exception in a handler is logged, and false is returned.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                switch (d.Command)
                {
                    case "settemp_resp":
                        SetTemp_Resp(d);
                        return true;
                    // A measurement reply is handled here as a reading and then also passed to the
                    // base class, which sees the same PDU.
                    case "getvalue_resp":
                        GetTemp_Resp(d);
                        return (base.DoDataReceived(d));
                    case "heaterinfo":
                        HeaterInfoResp(d);
                        return true;
                       
                    case "setheaterinfo_resp":
                        SetPushInfo_resp();
                        return true;
                    case "setbeta_resp":
                        SetBeta_resp();
                        return true;
                    default:
                        return (base.DoDataReceived(d));
                }

            }
            catch (Exception ex)
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occurred during data switching. Command: " + d.Command + ". " + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Runs for every reading. Threshold checks run only once a set-point exists, and the
        /// general reading event and log entry always follow.
        /// </summary>
        private void CallOnHeaterInfo(OzTemperature temp, HeaterState state)
        {
            if (desiredTemperature != null)
            {
                if (_heatDirection == HeatDirection.Unknown)
                {
                    // For example, with the set-point at 100, a first reading of 80 sets Heating
                    // and a first reading of 120 sets Cooling; a reading of exactly 100 sets
                    // Cooling.
                    if (temp < desiredTemperature)
                    {
                        _heatDirection = HeatDirection.Heating;
                    }
                    else
                    {
                        _heatDirection = HeatDirection.Cooling;
                    }
                }
                // With the set-point at 100 and both tolerances at 10, a heating reading of 95
                // passes 95 > 90 here and 95 < 110 in the next check, so each fires if its flag is
                // clear.
                if (_heatDirection == HeatDirection.Heating && temp > (desiredTemperature - TemperatureAboveTolerance) && !EventFlagAbove)
                {
                    CallOnTemperatureWentAbove(temp);
                }
                // This heating branch adds TemperatureAboveTolerance to the set-point; the cooling
                // branch below uses TemperatureBelowTolerance instead.
                if (_heatDirection == HeatDirection.Heating && temp < (desiredTemperature + TemperatureAboveTolerance) && !EventFlagBelow)
                {
                    CallOnTemperatureWentBelow(temp);
                }
                if (_heatDirection == HeatDirection.Cooling && temp < (desiredTemperature + TemperatureBelowTolerance) && !EventFlagBelow)
                {
                    CallOnTemperatureWentBelow(temp);
                }
                if (_heatDirection == HeatDirection.Cooling && temp > (desiredTemperature - TemperatureAboveTolerance) && !EventFlagAbove)
                {
                    CallOnTemperatureWentAbove(temp);
                }
                // The reached check ignores direction and uses OzTemperature's tolerance
                // comparison with TemperatureReachedTolerance; it fires once per flag clear and
                // adds a detection log entry.
                if (temp.Equals(desiredTemperature, TemperatureReachedTolerance) && !EventFlagReached)
                {
                    CallOnTemperatureReached(temp);
                    DetectionLogCache.Add(new OzDetectionLog("Temperature reached: " + temp));
                }
            }
            // Raised even without a set-point, so readings are reported before any SetTemperature
            // call.
            CallOnHeaterInfoReceived(temp, state);
            DetectionLogCache.Add(new OzDetectionLog("Temperature: " + temp));
        }


        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome(@"The welcome message is the first event the device sends
                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=IqlZci&type=OzTemperatureController&pos=2&name=MyThermostat&t=3")]

        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzTemperatureController")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyThermostat")]
        [OzA_DeviceParameter_T]

        public override bool OnWelcome(OzPDULineProtocol d)
        {
            // No behaviour of its own; the attributes above describe the welcome message for the
            // help pages.
            return base.OnWelcome(d);
        }

        [OzA_CommandName("Set heater info command")]
        [OzA_CommandInfo("Determines to send or not to send the heaterinfo event. If the command orders the sending of the event, we need to determine the time interval between the events.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setheaterinfo&interval=2000&state=1&t=0&id=IqlZci")]

        [OzA_DeviceParameter_C("setheaterinfo")]
        [OzA_DeviceParameter(Parameter = "interval", Type = "Int", Value = "0-2<sup>32</supb>", Functionality = "The time inverval to send the data in. It is in milliseconds.")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Bool", Value = "0 or 1", Functionality = "0 - Do not send heater informations. 1 - Send heater informations.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]

        public void TurnHeaterInfoOn()
        {
            // Only the off-to-on change queues a command. The interval sent is always 2000 ms,
            // whatever interval the polling timer uses.
            if (!_heaterInfoOn)
            {
                _heaterInfoOn = true;
                OzPDULineProtocol pdu = OzPDULineProtocol.CreatePDU("setheaterinfo", new KeyValuePair<string, string>("interval", "2000"), new KeyValuePair<string, string>("state", "1"));
                AppendToCommandQ(pdu);
            }
        }

        /// <summary>
        /// The state=0 command is sent only if reporting was on, but the polling timer is stopped
        /// in every case.
        /// </summary>
        public void TurnHeaterInfoOff()
        {
            if (_heaterInfoOn)
            {
                _heaterInfoOn = false;
                OzPDULineProtocol pdu = OzPDULineProtocol.CreatePDU("setheaterinfo", new KeyValuePair<string, string>("interval", "2000"), new KeyValuePair<string, string>("state", "0"));
                AppendToCommandQ(pdu);
            }
            TurnOffTemperaturePolling();
        }



        [OzA_CommandName("Response to Set heater info command")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setheaterinfo_resp&state=1&interval=2000&id=IqlZci&t=0")]

        [OzA_DeviceParameter_C("setheaterinfo_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "interval", Type = "Int", Value = "0-2<sup>32</supb>", Functionality = "The time inverval the data will be sent. It is in milliseconds.")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Bool", Value = "0 or 1", Functionality = "0 - Do not send heater informations. 1 - Send heater informations.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]

        public void SetPushInfo_resp()
        {
            // The acknowledgement only marks the device as ready; the echoed state and interval
            // are not read.
            CallOnDeviceReady();
        }


        [OzA_CommandName("GetValue command")]
        [OzA_CommandInfo("Gets temperature and heater state value.")]
        [OzA_CommandInfo("Example")]
        [OzA_CommandInfo("Gets the temperature value.")]
        [OzA_Example("c=getvalue&t=1&id=IqlZci")]

        [OzA_DeviceParameter_C("getvalue")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]

        public void GetTemperature()
        {
            // A bare getvalue command. Its reply also clears the poll gate, so a manual read can
            // unblock a stalled poll.
            OzPDULineProtocol pdu = new OzPDULineProtocol();
            pdu.Command = "getvalue";
            AppendToCommandQ(pdu);
        }



        [OzA_CommandName("Response to GetValue command")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=getvalue_resp&temp=146.91&id=IqlZci&t=1")]

        [OzA_DeviceParameter_C("getvalue_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "temp", Type = "Double", Value = "Range of temperature sensor.", Functionality = "Shows the measured temperature.")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Bool", Value = "0 or 1", Functionality = "1: If the heater is heating.<br/>0: If the heater is NOT heating.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]

        public void GetTemp_Resp(OzPDULineProtocol d)
        {
            // Reopens the poll gate before handling the reply as a normal reading.
            _isGetTempReceived = true;
            HeaterInfoResp(d);
        }

        public void SetTemperature(double temp, bool polling)
        {
            SetTemperature(new OzTemperature(temp), polling);
        }


        [OzA_CommandName("Set Temperature command")]
        [OzA_CommandInfo("Example")]
        [OzA_CommandInfo("Sets the temperature value.")]
        [OzA_Example("c=settemp&temp=100&t=3&id=IqlZci")]

        [OzA_DeviceParameter_C("settemp")]
        [OzA_DeviceParameter(Parameter = "temp", Type = "Double", Value = "Temperature range of the heater.", Functionality = "Desired temperature of the heater.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]

        public void SetTemperature(OzTemperature temp, bool polling)
        {
            // With polling, the timer is restarted at 2000 ms and reporting is also turned on;
            // without polling, only reporting is turned on.
            if (polling)
            {
                TurnOnTemperaturePolling(2 * 1000);
            }
            else
            {
                TurnHeaterInfoOn();
            }

            // A negative set-point is raised to 0 before it is stored or sent; for example, -5 is
            // sent as 0.
            if (temp < new OzTemperature(0)) { temp = new OzTemperature(0); }

            desiredTemperature = temp;
            // The flags are cleared here unless ClearEventFlags already ran since the last
            // set-point. The reset marker is then dropped so the next call clears them again.
            if (!eventsWereReset)
            { ClearEventFlags(); }

            eventsWereReset = false;

            string toTemp;


            // A fresh NumberFormatInfo is culture-independent, so the value is written with "." as
            // the decimal point whatever the machine's culture is; for example, 100.5 is sent as
            // temp=100.5.
            toTemp = temp.Value.ToString(new System.Globalization.NumberFormatInfo() { CurrencyDecimalSeparator = "." });
            OzPDULineProtocol pdu = new OzPDULineProtocol();
            pdu.Command = "settemp";
            pdu.Parameters.Add("temp", toTemp);
            AppendToCommandQ(pdu);
        }


        [OzA_CommandName("Response to Set Temperature command")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=settemp_resp&temp=100.00&id=IqlZci&t=3")]

        [OzA_DeviceParameter_C("settemp_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "temp", Type = "Double", Value = "100", Functionality = "Desired temperature of the heater.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]

        public void SetTemp_Resp(OzPDULineProtocol d)
        {
            // Marks the device ready before parsing, so even a reply without temp counts as an
            // acknowledgement.
            CallOnDeviceReady();

            if (d.Parameters.ContainsKey("temp"))
            {
                // With no LastKnownTemperature, the echoed value is ignored and OnTemperatureSet
                // is not raised.
                if (LastKnownTemperature == null) { return; }
                double fromTemp = OzCommonStrings.ToDoubleInvariant(d.Parameters["temp"]);
                // The confirmed set-point overwrites the last reading until the next heaterinfo or
                // getvalue_resp arrives.
                LastKnownTemperature.Set(fromTemp);

                CallOnTemperatureSet(LastKnownTemperature);
                DetectionLogCache.Add(new OzDetectionLog("Set temperature: " + fromTemp));

            }
        }



        [OzA_CommandName("Set Beta Coefficient command")]
        [OzA_CommandInfo("Determines the scale of the temperature growth or reduction.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setbeta&value=20&t=6&id=IqlZci")]

        [OzA_DeviceParameter_C("setbeta")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Int", Value = "0-2<sup>32</sup>", Functionality = "Sets the Beta Coefficient's value.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]

        public void SetBeta(int beta)
        {
            OzPDULineProtocol pdu = new OzPDULineProtocol();
            pdu.Command = "setbeta";
            // The value is sent as the plain integer text; the reply setbeta_resp only marks the
            // device ready.
            pdu.Parameters.Add("value", beta.ToString());
            AppendToCommandQ(pdu);
        }



        [OzA_CommandName("Response to Set Beta Coefficient command")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setbeta_resp&value=20&id=IqlZci&t=6")]

        [OzA_DeviceParameter_C("setbeta_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Int", Value = "0-2<sup>32</sup>", Functionality = "Value of Beta Coefficient.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]

        public void SetBeta_resp()
        {
            CallOnDeviceReady();
        }


        [OzA_CommandName("Event from device")]
        [OzA_CommandInfo("You can control the sending of this event with the 'setheaterinfo' command.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=heaterinfo&temp=136.01&desiredtemp=500.00&state=1&id=IqlZci&t=1")]

        [OzA_DeviceParameter_C("heaterinfo", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "temp", Type = "Double", Value = "Range of temperature sensor.", Functionality = "Shows the measured temperature.")]
        [OzA_DeviceParameter(Parameter = "desiredtemp", Type = "Double", Value = "Any temperature.", Functionality = "Desired temperature of the heater.")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Bool", Value = "0 or 1", Functionality = "1: If the heater is heating.<br/>0: If the heater is NOT heating.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]

        public void HeaterInfoResp(OzPDULineProtocol d)
        {
            // Any heaterinfo or getvalue_resp marks the device ready, even one that has no temp
            // parameter.
            CallOnDeviceReady();

            if (d.Parameters.ContainsKey("temp"))
            {
                double fromTemp = OzCommonStrings.ToDoubleInvariant(d.Parameters["temp"]);
                // The heater counts as on unless state is present and is exactly the text "0.00";
                // a state of "0" still counts as on.
                HeaterState foundState = HeaterState.HeaterOn;

                if (d.Parameters.ContainsKey("state") && (d.Parameters["state"] == "0.00"))
                { foundState = HeaterState.HeaterOff; }

                // The reading is stored before the threshold checks, and those checks receive this
                // same instance.
                LastKnownTemperature.Set(fromTemp);
                
                CallOnHeaterInfo(LastKnownTemperature, foundState);
            }
        }


        /// <summary>
        /// Needs Init to have created the timer. Stop and then Start restart the count, so the
        /// first tick comes one full interval after this call.
        /// </summary>
        public void TurnOnTemperaturePolling(int interval)
        {
            TurnHeaterInfoOn();
            _heaterInfoOn = true;
            _timerGetTemp.Interval = interval;
            _timerGetTemp.Stop();
            _timerGetTemp.Start();
        }
        /// <summary>
        /// Runs on each timer tick. It requests a new measurement only if the previous poll was
        /// answered; if no reply arrives, the gate stays closed and later ticks send nothing.
        /// </summary>
        void _timerGetTemp_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_isGetTempReceived == true)
            {
                _isGetTempReceived = false;
                RequestMeasurement();
            }
        }

        /// <summary>
        /// Clears the reporting state without sending a command; TurnHeaterInfoOff is the method
        /// that tells the device.
        /// </summary>
        public void TurnOffTemperaturePolling()
        {
            _heaterInfoOn = false;
            // The timer is null before Init and after SafeDispose.
            if (_timerGetTemp != null)
            {
                _timerGetTemp.Stop();
            }
        }


        #region init

        /// <summary>
        /// Supplies this device's own configuration type as its default.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzTemperatureControllerConfig();
        }

        /// <summary>
        /// The base class initialises first, then the local one-time setup runs.
        /// </summary>
        protected override void init()
        {
            base.init();
            Init();
        }

        bool _initialized = false;

        private void Init()
        {
            // Guards against repeated init calls, which would otherwise reset the tolerances and
            // create a second timer.
            if (_initialized == true) { return; }
            _initialized = true;

            TemperatureReachedTolerance = new OzTemperature(15);
            TemperatureAboveTolerance = new OzTemperature(10);
            TemperatureBelowTolerance = new OzTemperature(10);

            // The timer is created stopped and is started only by TurnOnTemperaturePolling.
            _timerGetTemp = new System.Timers.Timer();
            _timerGetTemp.Elapsed += _timerGetTemp_Elapsed;
            
            
        }

        #endregion

        /// <summary>
        /// A System.Timers.Timer, so its ticks run on a thread-pool thread rather than the caller's
        /// thread.
        /// </summary>
        System.Timers.Timer _timerGetTemp;

        //--------- Event call ---------

        public const string TAG_ReportOn = "reporton";
        /// <summary>
        /// These tags are matched exactly in In and listed by GetHelpMsg.
        /// </summary>
        public const string TAG_ReportOff = "reportoff";

        /// <summary>
        /// Detaches the handler before stopping and disposing the timer, then nulls it so later
        /// polling-off calls skip it.
        /// </summary>
        protected override void SafeDispose()
        {
            if (_timerGetTemp != null)
            {
                _timerGetTemp.Elapsed -= _timerGetTemp_Elapsed;
                _timerGetTemp.Stop();
                _timerGetTemp.Dispose();
                _timerGetTemp = null;
            }
            base.SafeDispose();
        }
        
        /// <summary>
        /// An exception thrown by a subscriber is logged through the callback instead of being
        /// passed to the caller.
        /// </summary>
        private void CallOnTemperatureSet(OzTemperature temp)
        {
            OzEventArgsExtension.Raise(OnTemperatureSet, this, new OzHeaterEventArgs(temp), exception =>
            {
                OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnTempSet event.");
            });
        }

        private void CallOnTemperatureWentAbove(OzTemperature temp)
        {
            // The flag is set before the event is raised, so a reading that arrives during a
            // handler cannot raise the same event again.
            EventFlagAbove = true;

            OzEventArgsExtension.Raise(OnTemperatureWentAbove, this, new OzHeaterEventArgs(temp), exception =>
            {
                OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnTemperatureReached event.");
            });
        }

        private void CallOnTemperatureWentBelow(OzTemperature temp)
        {
            EventFlagBelow = true;
            OzEventArgsExtension.Raise(OnTemperatureWentBelow, this, new OzHeaterEventArgs(temp), exception =>
            {
                OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnTemperatureReached event.");
            });
        }

        private void CallOnTemperatureReached(OzTemperature temp)
        {
            EventFlagReached = true;

            OzEventArgsExtension.Raise(OnTemperatureReached, this, new OzHeaterEventArgs(temp), exception =>
            {
                OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnTemperatureReached event.");
            });
        }

        /// <summary>
        /// Raises the event for every reading, then forwards the value to the engine when messaging
        /// is enabled.
        /// </summary>
        private void CallOnHeaterInfoReceived(OzTemperature temp, HeaterState state)
        {
            OzEventArgsExtension.Raise(OnHeaterInfoReceived, this, new OzHeaterEventArgs(temp), exception =>
            {
                OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnHeaterInfo event.");
            });

            // The heater state is passed along, but only the temperature goes into the message.
            if (MessagingEnabled) { CallMessageEvent_OnTemperatureController(temp.Value, state); }
        }



        /// <summary>
        /// the help GPC is requested so produce help GPC for OzTemperatureController device
        /// </summary>
        /// <returns></returns>

        public override OzGPC GetHelpGPC()
        {
            // Device is assigned before Init runs on the help view.
            OzTemperatureController_Help thisGPC = new OzTemperatureController_Help();
            thisGPC.Device = this;
            thisGPC.Init();
            return thisGPC;
        }


        public void CallMessageEvent_OnTemperatureController(double temperature, HeaterState state)
        {
            // Uses the current culture's number format; for example, 136.01 becomes "Temp=136.01"
            // where the decimal point is ".".
            string s = "Temp=" + temperature.ToString();
            Out_ToEngine(s);
        }

        /// <summary>
        /// Engine commands: the two report tags, "read", or any invariant-culture number as a new
        /// set-point; all other content goes to the base class.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask routedEnv)
        {
            string sc = routedEnv.ContentAsString;
            switch (sc)
            {
                case TAG_ReportOn:
                    TurnHeaterInfoOn();
                    return OzProcResult.Processed;
                case TAG_ReportOff:
                    TurnHeaterInfoOff();
                    return OzProcResult.Processed;
                case "read":
                    // Registers a one-time subscription only when the host offers the subscribers
                    // power; the measurement is requested either way.
                    if (PowerHost.HasPower<OzPowerSubscribers>())
                    {
                        PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.ProcessOneTimeSubscribeInput(routedEnv, sc);
                    }
                    GetTemperature();
                    return OzProcResult.Processed;
                default:
                    {
                        double temp;
                        // For example, "150.5" sets a 150.5 set-point with polling, while "abc"
                        // fails to parse and falls through to the base class.
                        if (OzCommonStrings.TryToDoubleInvariant(routedEnv.ContentAsString, out temp))
                        {
                            SetTemperature(temp, true);
                            return OzProcResult.Processed;
                        }
                    }
                    break;
            }
            return base.In(routedEnv);
        }

        /// <summary>
        /// Appends an HTML line for each report tag to the base help text.
        /// </summary>
        public override string GetHelpMsg()
        {
            return base.GetHelpMsg()
                   + "<B>" + TAG_ReportOn + "</B> - Turn on" + "<BR>\n"
                   + "<B>" + TAG_ReportOff + "</B> - Turn off" + "<BR>";
        }

        public override OzGPC GetTestGPC()
        {
            return new OzGPC_OzTemperatureController(this);
        }

    }
}
