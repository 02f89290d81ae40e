/*
 * Drives one push button over a line protocol. Outgoing commands (enablepullup, getstate) are
 * queued with AppendToCommandQ, and DoDataReceived routes each incoming line to one handler per
 * command. The getstate response and the buttonstatechange event both update the raw State. They
 * then call CallOnButtonStateChanged, which applies the ActiveLow inversion from config, raises
 * OnButtonStateChanged and, when messaging is enabled, forwards the value to the message handler.
 * That handler is created in PerformInitLoadedOrCreated3 and released in SafeDispose; outside that
 * span, outgoing messages are dropped with a warning.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("ButtonControllerTypeIcon.svg", CircuitSymbol = "ButtonControllerCircuitSymbol.svg")]
    [OzA_Description(@"Buttons are simple switch mechanisms for controlling some aspect of a machine or a process.
                        Buttons can be pressed or released. You can always ask the state of a button.
                        You can connect multiple buttons to your microcontroller, but do not forget to add them to your programcode.
                        Buttons use digital pins which are special microcontroller pins with HIGH or LOW states.
                        This depends if the button is pressed or not.",
        Description100 = "This is an On/Off button. You can connect multiple buttons to the microcontroller and their states can be asked.")]
    [OzA_NiceTypeName("Button")]
    [DataContract(Name = "OzButtonController", Namespace = "Ozeki")]

    public class OzButtonController : OzC_DeviceSerial, IOzButtonController, IOzHelp
    {
        /// <summary>
        /// The numeric values are sent as the state parameter: Disable becomes "0" and Enable
        /// becomes "1".
        /// </summary>
        public enum PullupMode
        {
            Disable = 0,
            Enable = 1
        }

        public const string ButtonIcon = "ButtonControllerTypeIcon.svg";

        /// <summary>
        /// Created in PerformInitLoadedOrCreated3 and set back to null in SafeDispose;
        /// CallMessageEvent_OnButtonStateChange checks it for null before use.
        /// </summary>
        private OzMH_ButtonController _messageHandler;

        /// <summary>
        /// Raw level last reported by the device, true only for "1". The ActiveLow inversion is
        /// never stored here; it is applied only to the value handed to listeners and messages.
        /// </summary>
        public bool State { get; set; }

        /// <summary>
        /// Changed only when an enablepullup_resp arrives, not when SendEnablePullup is called, so
        /// it follows the device's confirmation rather than the request.
        /// </summary>
        public PullupMode PullupState { get; private set; }

        /// <summary>
        /// The message handler exists only after this init step; a state change that reaches
        /// messaging earlier is logged as a warning and skipped.
        /// </summary>
        protected override sealed void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            _messageHandler = new OzMH_ButtonController(this);
        }

        /// <summary>
        /// Supplies the panel that subscribes to OnButtonStateChanged and sends pullup and getstate
        /// commands for this device.
        /// </summary>
        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzButtonController(this);
        }

        #region DataProcessor

        /// <summary>
        /// Dispatches on the command name. True means the line was handled here; false covers
        /// unknown commands and any exception thrown by a handler, which is logged together with
        /// the command.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                switch (d.Command)
                {
                    case "enablepullup_resp":
                        ProcessEnablePullupResp(d);
                        return true;
                    case "getstate_resp":
                        ProcessGetStateResp(d);
                        return true;
                    case "buttonstatechange":
                        ProcessButtonStateChangedEvent(d);
                        return true;

                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(OzHW.LogSource, ex, "Error occurred during data switching. Command: " + d.Command);
                return false;
            }
        }

        #region Welcome

        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome(@"The welcome message is the first event the device sends
                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=A47vvH&type=OzButtonController&pos=2&name=MyButton&t=3")]

        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzButtonController")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyButton")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol data)
        {
            return base.OnWelcome(data);
        }
        #endregion Welcome

        #region EnablePullup

        [OzA_CommandName("EnablePullup command")]
        [OzA_CommandInfo(
            "This command adds a resistor to the pin belonging to the button, basically setting it HIGH. It is used if there is a problem with the button and too many 'ButtonStateChange' events are called. Using this command can fix the button. This problem can happen with the button if it is not grounded correctly.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=enablepullup&state=1&id=A47vvH&t=0")]

        [OzA_DeviceParameter_C("enablepullup")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Bool", Value = "0,1", Functionality = "With 1 you can pullup the input, 0 sets it back to low state. If the button is in perfect condition it should work in both states.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SendEnablePullup(PullupMode mode)
        {
            // Casting the enum gives its numeric value, e.g. PullupMode.Enable -> 1 -> "1".
            var stateValue = ((int)mode).ToString();
            var pdu = new OzPDULineProtocol()
            {
                Command = "enablepullup"
            };
            pdu.Parameters.Add("state", stateValue);
            // The PDU is only queued here; the device's reply is handled later by
            // ProcessEnablePullupResp.
            AppendToCommandQ(pdu);
        }

        [OzA_CommandName("Response to EnablePullup command")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=enablepullup_resp&state=1&id=A47vvH&t=3")]

        [OzA_DeviceParameter_C("enablepullup_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Bool", Value = "0,1", Functionality = "If 1 the input is pulled up, if 0 then the input is set to low. If the button is in perfect condition it should work in both states.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ProcessEnablePullupResp(OzPDULineProtocol data)
        {
            // Only "1" enables; any other text, such as "0" or "true", disables. A missing state
            // parameter leaves PullupState unchanged.
            if (data.Parameters.ContainsKey("state"))
            {
                if (data.Parameters["state"] == "1")
                {
                    PullupState = PullupMode.Enable;
                }
                else
                {
                    PullupState = PullupMode.Disable;
                }
            }

            // Readiness is signalled even when the state parameter was missing.
            CallOnDeviceReady();
        }

        #endregion EnablePullup

        #region GetState

        [OzA_CommandName("GetState command")]
        [OzA_CommandInfo("This command returns the actual state of the connected button.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=getstate&id=A47vvH&t=1")]
        [OzA_DeviceParameter_C("getstate")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SendGetState()
        {
            var pdu = new OzPDULineProtocol()
            {
                Command = "getstate"
            };
            AppendToCommandQ(pdu);
        }

        [OzA_CommandName("Response to GetState command")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=getstate_resp&state=1&id=A47vvH&t=4")]

        [OzA_DeviceParameter_C("getstate_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Bool", Value = "0,1", Functionality = "It is the actual state of the button. 0 means LOW STATE, 1 means HIGH STATE.")]

        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ProcessGetStateResp(OzPDULineProtocol data)
        {
            // Only the exact text "1" counts as true. Without a state parameter the previous State
            // is kept and still reported below.
            if (data.Parameters.ContainsKey("state"))
            {
                if (data.Parameters["state"] == "1")
                {
                    State = true;
                }
                else
                {
                    State = false;
                }
            }

            // Unlike the buttonstatechange event, a getstate response also signals device
            // readiness.
            CallOnDeviceReady();
            // Passes the raw State; the ActiveLow inversion happens inside
            // CallOnButtonStateChanged.
            CallOnButtonStateChanged(State);

            // The log records the raw State, so with ActiveLow set it shows the opposite of the
            // value given to listeners.
            DetectionLogCache.Add(new OzDetectionLog("Gate state: " + State.ToString()));
        }

        #endregion GetState

        #region ButtonStateChanged

        [OzA_CommandName("OnStateChanged event")]
        [OzA_CommandInfo("This event is called if the button registered to this devicehandler is pressed or released.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=buttonstatechange&state=0&id=A47vvH&t=5")]
        [OzA_DeviceParameter_C("buttonstatechange", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Bool", Value = "0,1", Functionality = "It is the actual state of the button. 0 means LOW STATE, 1 means HIGH STATE.")]

        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ProcessButtonStateChangedEvent(OzPDULineProtocol data)
        {
            // Same parsing as the getstate response: "1" is true, anything else false, and a
            // missing parameter keeps the old value.
            if (data.Parameters.ContainsKey("state"))
            {
                if (data.Parameters["state"] == "1")
                {
                    State = true;
                }
                else
                {
                    State = false;
                }
            }

            CallOnButtonStateChanged(State);

            DetectionLogCache.Add(new OzDetectionLog("Gate state: " + State.ToString()));
        }

        #endregion ButtonStateChanged

        #endregion DataProcessor

        #region Config

        public OzButtonControllerConfig Config
        {
            // Casts the base config; CreateDefaultConfig stores an OzButtonControllerConfig, so
            // the cast holds for default configs.
            get { return (OzButtonControllerConfig)base.Config; }
            set { base.Config = value; }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzButtonControllerConfig();
        }

        private OzButtonControllerConfig ConfigOfButtonController { get { return Config; } }

        #endregion

        protected override void SafeDispose()
        {
            // Disposing and nulling the handler makes later message calls log a warning and return
            // instead of reaching a disposed object.
            if (_messageHandler != null)
            {
                _messageHandler.Dispose();
                _messageHandler = null;
            }

            base.SafeDispose();
        }

        #region Events

        public event EventHandler<ButtonChangedEventArgs> OnButtonStateChanged;

        private void CallOnButtonStateChanged(bool state)
        {
            // Inverts the value for listeners and messages only. For example, a raw "1" with
            // ActiveLow set reaches subscribers as false.
            if (ConfigOfButtonController.ActiveLow) state = !state;

            // The lambda logs, at error level, any exception that Raise passes to it.
            OnButtonStateChanged.Raise(this, new ButtonChangedEventArgs(state), exception =>
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during OnButtonChanged event. Reason: " + exception.Message);
            });

            // Message output follows local subscribers and is sent only when MessagingEnabled is
            // true.
            if (MessagingEnabled)
            {
                CallMessageEvent_OnButtonStateChange(state);
            }
        }

        #endregion Events

        #region Help
        public override OzGPC GetHelpGPC()
        {
            // Device is assigned before Init is called, so the help panel is built for this
            // instance.
            var help = new OzButtonController_Help()
            {
                Device = this
            };
            help.Init();
            return help;
        }

        #endregion

        #region Messages

        public void CallMessageEvent_OnButtonStateChange(bool state)
        {
            if (_messageHandler == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Cannot send message, message handler is null!");
                return;
            }

            // Passes the state together with the sliding window settings from config; how they are
            // applied is decided by the handler.
            _messageHandler.Out(state, Config.UseSlidingWindow, Config.WindowSizeInSeconds);
        }

        #endregion Messages

        /// <summary>
        /// Returns null, so the device offers no test view of its own here.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            return null;
        }
    }
}
