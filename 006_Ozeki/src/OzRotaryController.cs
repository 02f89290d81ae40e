/*
 * Turns "rotarychange" messages from a rotary encoder board into device state, a detection log
 * entry, an acknowledgement, a .NET event and, when messaging is on, one text message.
 * OzRotaryController.DoDataReceived routes the message to ProcessRotaryChangedEvent. That method
 * sets ButtonState, LeftState and RightState, echoes the parameters back as "rotarychange_resp",
 * adds a log entry and calls CallOnRotaryChanged. Each OzGPC_OzRotaryController panel subscribes
 * to OnRotaryChanged in its constructor and appends one readable line per change until Dispose
 * unsubscribes it. The help classes list, per supported board, the sketch, wiring picture,
 * libraries and parts, and the help page pairs each text message the device emits with a
 * description.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki {

    /// <summary>
    /// A snapshot of the three encoder flags at one change; the setters are private, so a
    /// subscriber cannot alter what later subscribers see.
    /// </summary>
    public class RotaryChangedEventArgs :EventArgs
    {
        public bool Button { get; private set; }
        public bool Left { get; private set; }
        public bool Right { get; private set; }

        public RotaryChangedEventArgs(bool button, bool left, bool right)
        {
            Button = button;
            Left = left;
            Right = right;
        }
    }
    /// <summary>
    /// Gadget Panel Container for OzRotaryController
    /// </summary>
    public class OzGPC_OzRotaryController : OzGPC_Device
    {
        /// <summary>
        /// Gets the controlled OzRotaryController
        /// </summary>
        public OzRotaryController ControlledDevice
        {
            get
            {
                // Narrows the base device with as, so a device of another type reads as null
                // rather than throwing; Dispose checks for that null.
                return base.ControlledDevice as OzRotaryController;
            }
        }

        /// <summary>
        /// It creates a new OzGPC_OzRotaryController.
        /// It subcribes to the rotary changed event of OzRotaryController.
        /// </summary>
        /// <param name="rotaryControllerInstance">OzRotaryController instance.</param>
        public OzGPC_OzRotaryController(OzRotaryController rotaryControllerInstance) : base(rotaryControllerInstance)
        {
            // Dispose removes this handler again; without that, the device would keep calling into
            // a disposed panel.
            ControlledDevice.OnRotaryChanged += RotaryController_RotaryChanged;
        }

        public override OzGPC GetTestGPC()
        {
            // The test view is only a heading label; change lines reach the panel through the
            // AppendEvent call in the handler below.
            return new OzGPC_Label("Events from Arduino:", true);
        }

        /// <summary>
        /// Process the RotaryChanged event of OzRotaryController
        /// </summary>
        /// <param name="sender">OzRotaryController</param>
        /// <param name="e">Event arguments</param>
        private void RotaryController_RotaryChanged(object sender, RotaryChangedEventArgs e)
        {
            // Each flag maps to On or Off, so button=1, left=0, right=0 appends "Rotary state
            // changed: Button: On, Left: Off, Right: Off".
            string btnStr = e.Button ? "On" : "Off";
            string leftStr = e.Left ? "On" : "Off";
            string rightStr = e.Right ? "On" : "Off";
            AppendEvent("Rotary state changed: Button: " + btnStr + ", Left: " + leftStr + ", Right: " + rightStr);
        }

        public override void Dispose()
        {
            // Checked once without the lock for a cheap exit and again under SYNC, so two
            // concurrent Dispose calls cannot both unsubscribe and call base.Dispose.
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (ControlledDevice != null)
                {
                    // The handler is removed before base.Dispose, so the device stops raising
                    // changes into a panel that is being torn down.
                    ControlledDevice.OnRotaryChanged -= RotaryController_RotaryChanged;
                }
                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Help entries for the Arduino Mega 2560: the file names of the sketch, wiring picture and
    /// libraries, plus the parts list.
    /// </summary>
    public class OzRotaryController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            return new string[] { "OzRotaryControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "Rotary_Mega.png" };
        }
        
        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzRotaryController.h"};
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Mega 2560", "Rotary encoder", "3 Resistors 1kΩ" };
        }
    }
    
    /// <summary>
    /// Help entries for the Arduino Nano, in the same four lists as the Mega entry.
    /// </summary>
    public class OzRotaryController_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzRotaryControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "Rotary_Nano.png" };
        }
        
        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzRotaryController.h"};
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Nano", "Rotary encoder", "3 Resistors 1kΩ" };
        }
    }
    
    /// <summary>
    /// Help entries for the Arduino Uno, in the same four lists as the Mega entry.
    /// </summary>
    public class OzRotaryController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzRotaryControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "Rotary_Uno.png" };
        }
        
        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzRotaryController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Uno", "Rotary encoder", "3 Resistors 1kΩ" };
        }
    }
    
    /// <summary>
    /// The two overrides supply the board list and the sample device messages to the
    /// OzGPC_DeviceSerial_Help base; GetHelpGPC sets Device and then calls Init.
    /// </summary>
    public class OzRotaryController_Help : OzGPC_DeviceSerial_Help
    {
        
        /// <summary>
        /// A new list of four board entries is built on each call, in the order Mega 2560, Nano,
        /// Uno, Raspberry Pi 3.
        /// </summary>
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>()
            {
                new OzRotaryController_Help_ArduinoMega2560(),
                new OzRotaryController_Help_ArduinoNano(),
                new OzRotaryController_Help_ArduinoUno(),
                new OzRotaryController_Help_RaspberryPI3()
            };
        }

        

        /// <summary>
        /// The keys are exactly the four texts CallMessageEvent_OnRotaryChanged can send: left,
        /// right, on and off.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            return new Dictionary<string, string>
            {
                { "on", "Button pressed." },
                { "off", "Button released." },
                { "left", "Turned one tick to left." },
                { "right", "Turned one tick to right." },
            };
        }
    }
    /// <summary>
    /// Help entries for the Raspberry Pi 3. Here Ino names a Python script, and Libs lists Python
    /// imports instead of header files.
    /// </summary>
    public class OzRotaryController_Help_RaspberryPI3 : OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        public override string[] Ino()
        {
            return new string[] { "OzRotaryEncoderTest.py" };
        }

        public override string[] Wiring()
        {
            return new string[] { "Rotary_RPI.png" };
        }
        
        public override string[] Libs()
        {
            return new string[] { "RPi.GPIO as GPIO", "time" };
        }

        public override string[] Parts()
        {
            return new string[] { "Raspberry PI", "Rotary encoder", "3 Resistors 1kΩ" };
        }
    }
    /// <summary>
    /// Represents a rotary encoder device in the Ozeki Hardware system.
    /// Rotary encoders are designed for infinite circular turns in both direction. You can press the top button to send
    ///                         out an extra event. Encoders can sense if they are turned in full, half or quarter rounds depending on the type of the encoder.
    ///                         They send out these turns in bit arrays. To see the prompt bit arrays you should receive,
    ///                         please check the datasheet of the encoder you are using. You can find datasheets on the internet.
    ///                         When the rotary encoder is turned by someone or the button is pressed an event is sent from the device.
    /// </summary>
    [OzA_NiceTypeName("Rotary Encoder")]
    [OzA_Description("Rotary encoders are designed for infinite circular turns in both direction. You can press the top button to send\r\n                        out an extra event. Encoders can sense if they are turned in full, half or quarter rounds depending on the type of the encoder.\r\n                        They send out these turns in bit arrays. To see the prompt bit arrays you should receive,\r\n                        please check the datasheet of the encoder you are using. You can find datasheets on the internet.\r\n                        When the rotary encoder is turned by someone or the button is pressed an event is sent from the device.", Description100 = "Rotary encoders can circulary turn in both direction and has a button. An event is sent at any statechange.")]
    [OzA_Icon("RotaryControllerTypeIcon.svg",CircuitSymbol = "RotaryControllerCircuitSymbol.svg")]
    [DataContract(Name = "OzRotaryController", Namespace = "Ozeki")]
    public class OzRotaryController : OzC_DeviceSerial, IOzDetectionLogProvider_C, IOzHelp
    {
        /// <summary>
        /// Created lazily by the DetectionLogCache getter and null until first read.
        /// </summary>
        private OzDetectionLogCache _detectionLogCache;


        /// <summary>
        /// Same file name as the one in the OzA_Icon attribute on this class.
        /// </summary>
        public const string RotaryEncoder_Icon = "RotaryControllerTypeIcon.svg";

        /// <summary>
        /// These hold the last values parsed from a complete rotarychange message. They stay false
        /// until the first such message arrives, and a message missing any of the three parameters
        /// does not change them.
        /// </summary>
        public bool ButtonState { get; private set; }
        public bool LeftState { get; private set; }
        public bool RightState { get; private set; }

        protected override void CreateDefaultConfig()
        {
            Config = new OzRotaryControllerConfig();
        }

        /// <summary>
        /// Each call builds a separate panel, and each panel is its own subscriber to
        /// OnRotaryChanged.
        /// </summary>
        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzRotaryController(this);
        }

        /// <summary>
        /// Only the "rotarychange" command is handled, and it returns true; any other command
        /// returns false. Exceptions from processing are logged with the command name and reported
        /// as false, so they do not reach the caller.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                if (d.Command == "rotarychange")
                {
                    ProcessRotaryChangedEvent(d);
                    return true;
                }
                return false;
            }
            catch (Exception ee)
            {
                OzLoggerAdvanced.LogException(M.LogSource, ee, "Error occurred during data switching. Command: " + d.Command);
                return false;
            }

        }

        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome(@"The welcome message is the first event the device sends
                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=IqlZci&type=OzRotaryController&pos=2&name=MyRotary&t=3")]
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzRotaryController")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyRotary")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol data)
        {
            // Only the documentation attributes differ from the base; the welcome handling itself
            // is inherited.
            return base.OnWelcome(data);
        }

        [OzA_CommandName("Rotary Changed event")]
        [OzA_CommandInfo("This event is called if the rotary encoder changes direction or the button is pressed or released.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=rotarychange&button=1&left=0&right=0&id=IqlZci&t=3")]
        [OzA_DeviceParameter_C("rotarychange", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "button", Type = "Bool", Value = "0,1", Functionality = "Button's state (see: OzekiButtonController).")]
        [OzA_DeviceParameter(Parameter = "left", Type = "Bool", Value = "0,1", Functionality = "If rotated left, it changes to 1. It is 0 otherwise.")]
        [OzA_DeviceParameter(Parameter = "right", Type = "Bool", Value = "0,1", Functionality = "If rotated right, it changes to 1. It is 0 otherwise.")]         
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ProcessRotaryChangedEvent(OzPDULineProtocol data)
        {
            // A message missing any of the three parameters is ignored entirely: it causes no
            // state change, acknowledgement, log entry or event.
            if (data.Parameters.ContainsKey("button") && data.Parameters.ContainsKey("left") && data.Parameters.ContainsKey("right"))
            {
                // Only the exact string "1" counts as true for each flag; "0", "true" or any other
                // text leaves the flag false.
                if (data.Parameters["button"] == "1")
                {
                    ButtonState = true;
                }
                else
                {
                    ButtonState = false;
                }

                if (data.Parameters["left"] == "1")
                {
                    LeftState = true;
                }
                else
                {
                    LeftState = false;
                }

                if (data.Parameters["right"] == "1")
                {
                    RightState = true;
                }
                else
                {
                    RightState = false;
                }

                // The acknowledgement is queued before logging and before any subscriber of
                // OnRotaryChanged runs.
                SendRotaryChangedResp(data);

                // The log text uses lowercase on/off, for example "Btn: on, L: off, R: off",
                // unlike the panel's On/Off.
                OzDetectionLog detectionLog = new OzDetectionLog(string.Format("Btn: {0}, L: {1}, R: {2}", (ButtonState ? "on" : "off"), (LeftState ? "on" : "off"), (RightState ? "on" : "off")));
                DetectionLogCache.Add(detectionLog);

                // The stored properties are passed, so subscribers receive the same values that
                // ButtonState, LeftState and RightState hold at this moment.
                CallOnRotaryChanged(ButtonState, LeftState, RightState);
            }
        }

        [OzA_CommandName("Response to Rotary Changed event")]
        [OzA_CommandInfo("This response is sent from your computer.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=rotarychange_resp&button=1&left=0&right=0&id=IqlZci&t=0")]
        [OzA_DeviceParameter_C("rotarychange", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "button", Type = "Bool", Value = "0,1", Functionality = "Button's state (see: OzekiButtonController).")]
        [OzA_DeviceParameter(Parameter = "left", Type = "Bool", Value = "0,1", Functionality = "If rotated left, it changes to 1. It is 0 otherwise.")]
        [OzA_DeviceParameter(Parameter = "right", Type = "Bool", Value = "0,1", Functionality = "If rotated right, it changes to 1. It is 0 otherwise.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SendRotaryChangedResp(OzPDULineProtocol data)
        {
            // The attributes above document the reply; the reply itself is built by
            // CreateAutoResponse.
            CreateAutoResponse(data);
        }

        private void CreateAutoResponse(OzPDULineProtocol data)
        {
            // The reply takes the incoming command with "_resp" appended and a copy of every
            // parameter. A rotarychange with button=1, left=0, right=0 is therefore answered by
            // rotarychange_resp carrying button=1, left=0, right=0 and any other parameters it
            // had.
            OzPDULineProtocol response = new OzPDULineProtocol();
            response.Command = data.Command + "_resp";
            foreach (var param in data.Parameters)
            {
                response.Parameters.Add(param.Key, param.Value);
            }

            AppendToCommandQ(response);
        }

        /// <summary>
        /// OzDetectionLog event log of OzRotaryController
        /// </summary>
        [OzA_Details_ControlTable("DetectionLog", Section = "Log", Order = 1000, Type = typeof(OzGPC_DetectionLog), LabelVisibility = OzVisibility.Auto)]
        public IOzDetectionLogProvider_C DetectionLog
        {
            // Returns the controller itself, which implements IOzDetectionLogProvider_C, so the
            // DetectionLog control table binds to this object.
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Gets the <see cref="DetectionLogCache"/> object that belongs to OzRotaryController.
        /// </summary>
        public OzDetectionLogCache DetectionLogCache
        {
            get
            {
                // The first caller creates the cache with this controller as its owner, and later
                // callers get the same instance.
                if (_detectionLogCache == null)
                {
                    _detectionLogCache = new OzDetectionLogCache(this);
                }
                return _detectionLogCache;
            }
        }

        /// <summary>
        /// This event is called when the state of the button, left or right had changed.
        /// </summary>
        public event EventHandler<RotaryChangedEventArgs> OnRotaryChanged;

        /// <summary>
        /// This method calls the OnRotaryChanged event.
        /// </summary>
        /// <param name="button">Button's state.</param>
        /// <param name="left">Left's state.</param>
        /// <param name="right">Right's state.</param>
        private void CallOnRotaryChanged(bool button, bool left, bool right)
        {
            // The lambda passed to Raise logs any exception it reports; the messaging step below
            // runs after Raise returns.
            OnRotaryChanged.Raise(this, new RotaryChangedEventArgs(button, left, right), exception =>
            {
                OzLoggerAdvanced.LogException(M.LogSource, exception, "Error occured during OnRotaryChanged event.");
            });

            // Text messages go to the engine only when MessagingEnabled is set; the .NET event
            // above is raised either way.
            if (MessagingEnabled)
            {
                CallMessageEvent_OnRotaryChanged(button, left, right);
            }
        }

        public override OzGPC GetHelpGPC()
        {
            // Device is assigned in the initializer, so it is already set when Init runs.
            OzRotaryController_Help help = new OzRotaryController_Help(){
                Device = this,
            };
            help.Init();
            return help;
        }

        /// <summary>
        /// Sends exactly one message per change, checking left, then right, then the button. For
        /// example, left=1 with button=1 sends only "left", and all three false sends "off".
        /// </summary>
        private void CallMessageEvent_OnRotaryChanged(bool button, bool left, bool right)
        {
            if (left)
            {
                Out_ToEngine("left");
                return;
            }
            if (right)
            {
                Out_ToEngine("right");
                return;
            }
            if (button)
            {
                Out_ToEngine("on");
                return;
            }
            if (!button)
            {
                Out_ToEngine("off");
                return;
            }
        }

        public override OzGPC GetTestGPC()
        {
            // Returns a new panel on each call; each panel subscribes to OnRotaryChanged and needs
            // Dispose to unsubscribe.
            return new OzGPC_OzRotaryController(this);
        }
    }
}
