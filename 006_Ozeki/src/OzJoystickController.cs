/*
 * Holds everything for an analog joystick on a serial board: its empty config type, a test
 * emulator that answers resets, event argument types, a test GUI panel, per-board help pages and
 * the device class itself. At init the device queues a 'reset_joystick' command, and the board's
 * 'reset_resp' marks it ready. 'joystick_changed' lines are parsed into x, y and a button flag,
 * raised as JoystickChanged and logged. The GUI panel subscribes to that event to move its
 * joystick control and update labels. Messages to the engine are throttled by the last values
 * sent, while the event fires for every reading.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Carries no settings beyond the serial device base; it exists so the joystick gets its own
    /// config type, name and icon.
    /// </summary>
    [OzA_NiceTypeName("Joystick")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your Joystick device.")]
    [OzA_Icon("JoystickControllerTypeIcon.svg")]
    public class OzJoystickControllerConfig : OzConf_DeviceSerial
    {

    }

    /// <summary>
    /// Stands in for the board in tests by answering the reset command the way the real firmware is
    /// expected to.
    /// </summary>
    public class OzJoystickControllerEmulator : DeviceEmulator
    {
        /// <summary>
        /// Only reset_joystick builds a response here. When Resp is null, nothing is sent.
        /// </summary>
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            // Stored before any check so the base helpers can read the incoming PDU, including for
            // commands that get no reply.
            Pdu = pdu;
            if (pdu.Command == "reset_joystick")
            {
                Resp = OzPDULineProtocol.CreatePDU("reset_resp");
            }

            if (Resp == null)
            {
                return;
            }

            // Each name is offered to TryAddParameter in turn before the reply is sent.
            TryAddParameter("t");
            TryAddParameter("id");
            TryAddParameter("state");
            TryAddParameter("left");
            TryAddParameter("right");
            TryAddParameter("up");
            TryAddParameter("down");

            SendPDU(Resp);
        }
    }

    /// <summary>
    /// Position and button state of one reading, immutable after construction; this is the type
    /// JoystickChanged carries.
    /// </summary>
    public class JoystickChangedArgs : EventArgs
    {
        public int X { get; private set; }
        public int Y { get; private set; }
        public bool IsPushed { get; private set; }

        public JoystickChangedArgs(int x, int y, bool ispushed)
        {
            X = x;
            Y = y;
            IsPushed = ispushed;
        }
    }

    /// <summary>
    /// Four-direction form built on ButtonChangedEventArgs, which receives the button state through
    /// its constructor.
    /// </summary>
    public class JoystickChangedEventArgs : ButtonChangedEventArgs
    {
        public int Left { get; private set; }
        public int Up { get; private set; }
        public int Right { get; private set; }
        public int Down { get; private set; }

        public JoystickChangedEventArgs(bool buttonState, int left, int up, int right, int down)
            : base(buttonState)
        {
            Left = left;
            Up = up;
            Right = right;
            Down = down;
        }
    }

    public class OzGPC_OzJoystickController : OzGPC_Device
    {
        /// <summary>
        /// Kept so Dispose can unsubscribe from the same instance it subscribed to in the
        /// constructor.
        /// </summary>
        public OzJoystickController JoystickController { get; private set; }

        private OzGPC_Joystick _joystickGui;
        private OzGPC_Label _coordinateState;
        private OzGPC_Label _pushedState;

        public OzGPC_OzJoystickController(OzJoystickController joystickControllerInstance)
            : base(joystickControllerInstance)
        {
            JoystickController = joystickControllerInstance;

            // Subscribed for the panel's lifetime; Dispose removes the handler so a disposed panel
            // is no longer called.
            JoystickController.JoystickChanged += JoystickController_JoystickChanged;
        }

        public override OzGPC GetTestGPC()
        {
            // Creates the three controls the event handler writes to. Calling it again replaces
            // the fields, so the handler then updates only the newest set.
            OzGPC_List oGroup = new OzGPC_List();

            _joystickGui = new OzGPC_Joystick(OzJoystickDisplayMode.NORMAL);
            _coordinateState = new OzGPC_Label();
            _coordinateState.SocketLinkEnabled = true;

            _pushedState = new OzGPC_Label();
            _pushedState.SocketLinkEnabled = true;

            oGroup.AddItems(new OzGPC[] { _joystickGui, _coordinateState, _pushedState });

            return oGroup;

        }

        private string GetStateInfo(JoystickChangedArgs e)
        {
            // A reading of x=60, y=180 gives 'X: 60 Y: 180'.
            return "X: " + e.X + " " + "Y: " + e.Y;
        }

        /// <summary>
        /// The controls used here are created in GetTestGPC, so readings that arrive before it ran
        /// are ignored. Labels are refreshed only when their text changes, but every later reading
        /// is appended to the event log.
        /// </summary>
        private void JoystickController_JoystickChanged(object sender, JoystickChangedArgs e)
        {
            // _pushedState is assigned last in GetTestGPC, so once it is set the joystick control
            // and coordinate label are set too.
            if (_pushedState == null)
                return;

            // The position control is updated on every reading, unlike the labels below.
            _joystickGui.SetPosition(e.X, e.Y, e.IsPushed);
            string txt = GetStateInfo(e);
            if (_coordinateState.Text != txt)
            {
                _coordinateState.Text = txt;
                _coordinateState.Refresh();
            }
            
            string buttonText = e.IsPushed ? "Pressed" : "Released";
            buttonText = "Button state: " + buttonText;

            if (_pushedState.Text != buttonText)
            {
                _pushedState.Text = buttonText;
                _pushedState.Refresh();
            }
            
            // The log entry holds only the coordinate text; button changes show in the label but
            // not in the appended event.
            AppendEvent(txt);
        }

        /// <summary>
        /// Checked once outside the lock for a cheap exit and again inside it, so two threads
        /// disposing at once unsubscribe and call base.Dispose only once.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (JoystickController != null)
                {
                    JoystickController.JoystickChanged -= JoystickController_JoystickChanged;
                }

                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Board help pages only differ in returned file names and parts list; Ino names the sketch,
    /// Wiring the picture, Libs the headers to include.
    /// </summary>
    public class OzJoystickController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzAnalogJoyControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new[] { "Joystick_Mega.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzAnalogJoyController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Mega 2560", "Joystick", "Resistor 1kΩ" };
        }
    }

    public class OzJoystickController_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {

        public override string[] Ino()
        {
            // The Nano, Uno and Matrix pages return the same sketch file name as the Mega 2560
            // page.
            return new string[] { "ArduinoMega2560.OzAnalogJoyControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new[] { "Joystick_Nano.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzAnalogJoyController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Nano", "Joystick", "Resistor 1kΩ" };
        }
    }

    public class OzJoystickController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzAnalogJoyControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new[] { "Joystick_Uno.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzAnalogJoyController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Uno", "Joystick", "Resistor 1kΩ" };
        }
    }

    public class OzJoystickController_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzAnalogJoyControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            // Returns one empty file name rather than an empty array.
            return new[] { "" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzAnalogJoyController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Ozeki Nano Module", "Joystick" };
        }
    }

    public class OzJoystickController_Help : OzGPC_DeviceSerial_Help
    {
        /// <summary>
        /// Lists the Mega 2560, Nano and Uno pages in that order.
        /// </summary>
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>
            {
                new OzJoystickController_Help_ArduinoMega2560(),
                new OzJoystickController_Help_ArduinoNano(),
                new OzJoystickController_Help_ArduinoUno()
            };
        }

        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            // The key is an engine message in the 'x=..&y=..&button=..' form built by
            // CallMessageEvent_OnJoystickStateChange.
            return new Dictionary<string, string>
            {
                {"x=60&y=180&button=1","The joystick is moved to the x=60, y=180 position and the button is pressed." }
            };
        }
    }

    [DataContract(Name = "OzJoystickController", Namespace = "Ozeki")]   
    [OzA_Icon("JoystickControllerTypeIcon.svg", CircuitSymbol = "JoystickControllerCircuitSymbol.svg")]
    [OzA_NiceTypeName("Joystick")]
    [OzA_Description("Analog Joysticks can be moved or pressed. Before using a joystick do not forget to lay it on a flat surface\r\n" +
                        "                        and leave it in the center position. Finally send a reset message to the joystick.\r\n" +
                        "                        After the origo is set you can move it in 4 directions and press the top button.\r\n" +
                        "                        Every joystick manipulation will generate an event.\r\n" +
                        "                        Joysticks can be used for interacting with physical or digital environments.",Description100 = "You can measure 2 axis movement of the analog joystick and sense the button on the top of the joystick.")]
    public class OzJoystickController : OzC_DeviceSerial, IOzHelp
    {
        public const string Joystick_Icon = "JoystickControllerTypeIcon.svg";

        /// <summary>
        /// Last position and button state sent to the engine, not the last reading; they start at
        /// 0, 0 and released.
        /// </summary>
        private double previousDX = 0;
        private double previousDY = 0;
        private bool previousButton = false;

        /// <summary>
        /// The reset is queued right after base initialisation, so the centre point is set before
        /// readings are used; the device counts as ready only when 'reset_resp' comes back.
        /// </summary>
        protected override void init()
        {
            base.init();
            SendReset();
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzJoystickControllerConfig();
        }

        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzJoystickController(this);
        }

        /// <summary>
        /// Returns true for the two known commands. Unknown commands and handler exceptions are
        /// logged with the full exception and return false.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                switch (d.Command)
                {
                    case "joystick_changed":
                        OnJoystickChanged_Resp(d);
                        return true;
                    case "reset_resp":
                        // The reset answer is what marks the device ready.
                        CallOnDeviceReady();
                        return true;
                    default:
                        OzLogger.Log(OzHW.LogSource, LogLevel.ERROR, "Joystick controller has sent an invalid command. Command: " + d.Command);
                        return false;
                }
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(OzHW.LogSource, ex, "Error occurred during data switching. Command: " + d.Command);
                return false;
            }
        }

        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzAnalogJoystickController")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyJoystick")]
        [OzA_DeviceParameter_T]
        [OzA_Example("c=welcome&&id=AAA000&type=OzAnalogJoystickController&pos=2&name=MyJoystick&t=3")]
        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome(
            "The welcome message is the first event the device sends\r\n" +
            "                                                            to notify the computer about it's presence."
            )]
        [OzA_CommandInfo("Example")]
        public override bool OnWelcome(OzPDULineProtocol d) { return base.OnWelcome(d); }

        /// <summary>
        /// SendReset queues a bare 'reset_joystick' command; it is called both at init and when the
        /// engine sends 'reset'.
        /// </summary>
        [OzA_DeviceParameter_C("reset_joystick")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        [OzA_Example("c=reset_joystick&id=AAA000&t=0")]
        [OzA_CommandName("Reset Joystick command")]
        [OzA_CommandInfo("Resets the centerpoint of the joystick on the microcontroller's end. You should only reset your joystick if it is not used.")]
        [OzA_CommandInfo("Example")]
        public void SendReset()
        {
            OzPDULineProtocol p = new OzPDULineProtocol();
            p.Command = "reset_joystick";
            AppendToCommandQ(p);
        }

        /// <summary>
        /// Documents the 'reset_resp' answer; the incoming answer itself is handled in
        /// DoDataReceived, not here.
        /// </summary>
        [OzA_DeviceParameter_C(value: "reset_resp",functionality: "Identifies the response.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        [OzA_Example("c=reset_resp&id=AAA000&t=4")]
        [OzA_CommandName("Response to Reset Joystick command")]
        [OzA_CommandInfo("Sends a response if the joystick reset has been completed.")]
        [OzA_CommandInfo("Example")]
        public void SendReset_Resp()
        {
            /*not used*/
        }

        /// <summary>
        /// OnJoystickChanged_Resp turns a 'joystick_changed' PDU into a reading. Each missing or
        /// unparsable field falls back to 0 or released instead of rejecting the line.
        /// </summary>
        [OzA_DeviceParameter_C(value: "joystick_changed",functionality: "Identifies the event.")]
        [OzA_DeviceParameter(
            Parameter = "x",
            Type = "Byte",
            Value = "0 to 255",
            Functionality = "The x coordinate of the current position."
        )]
        [OzA_DeviceParameter(
            Parameter = "y",
            Type = "Byte",
            Value = "0 to 255",
            Functionality = "The y coordinate of the current position."
        )]
        [OzA_DeviceParameter(
            Parameter = "button",
            Type = "Bool",
            Value = "0 - 1",
            Functionality = "Button's state. 1 if pressed, 0 if released."
        )]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        [OzA_Example("c=joystick_changed&x=112&y=164&button=1&id=AAA000&t=5")]
        [OzA_CommandName("Joystick Changed event")]
        [OzA_CommandInfo("This event is called if the joystick moves or the top button is pressed or released.")]
        [OzA_CommandInfo("Example")]
        public void OnJoystickChanged_Resp(OzPDULineProtocol d)
        {
            // Defaults used when a parameter is absent; int.TryParse also sets its out value to 0
            // when parsing fails, so 'x=abc' reads as 0.
            int x = 0;
            int y = 0;
            bool buttonState = false;

            if (d.Parameters.ContainsKey("x"))
            {
                int.TryParse(d.Parameters["x"], out x);
            }

            if (d.Parameters.ContainsKey("y"))
            {
                int.TryParse(d.Parameters["y"], out y);
            }

            if (d.Parameters.ContainsKey("button"))
            {
                // Only the exact text '1' means pressed; '0', 'true' or any other value count as
                // released.
                buttonState = d.Parameters["button"] == "1" ? true : false;
            }

            // The event and engine message come before the detection log entry is written.
            CallOnJoystickChanged(x, y, buttonState);

            string stateStr = "x: " + x + " y: " + y + "button: " + buttonState;
            DetectionLogCache.Add(new OzDetectionLog(stateStr));
        }

        public event EventHandler<JoystickChangedArgs> JoystickChanged;

        private void CallOnJoystickChanged(int x, int y, bool b)
        {
           // Exceptions reported by Raise go to the callback, which logs them, and the engine
           // forwarding below still runs.
           JoystickChanged.Raise(this, new JoystickChangedArgs(x, y, b), exception =>
           {
               OzLoggerAdvanced.LogException(M.LogSource, exception, "Error occured during JoystickChanged event.");
           });

            if (MessagingEnabled)
            {
                CallMessageEvent_OnJoystickStateChange(x, y, b);
            }
        }

        public override OzGPC GetHelpGPC()
        {
            OzJoystickController_Help help = new OzJoystickController_Help();
            help.Device = this;
            help.Init();
            return help;
        }

        /// <summary>
        /// Called for every reading while messaging is enabled, but sends only when the button
        /// changed or an axis moved more than 5 from the last sent value.
        /// </summary>
        public void CallMessageEvent_OnJoystickStateChange(int x, int y, bool button)
        {
            // With 100 last sent, x=105 differs by 5 and is suppressed while x=106 is sent. From
            // the start values 0, 0 and released, a first reading of x=3, y=2 with the button up
            // sends nothing.
            if (button != previousButton || Math.Abs(previousDX - x) > 5 || Math.Abs(previousDY - y) > 5)
            {
                // Updated only when a message goes out, so slow drift adds up until it passes 5
                // against the last sent value.
                previousDX = x;
                previousDY = y;
                previousButton = button;

                // Button is sent as 0 or 1, e.g. 'x=60&y=180&button=1'.
                string msg = "x=" + x + "&y=" + y + "&button=" + Convert.ToInt32(button);
                Out_ToEngine(msg);
            }
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // Lower-casing and trimming make ' Reset ' match too; any other text goes to the base
            // handler.
            if (task.Message.Text.ToLower().Trim() == "reset")
            {
                SendReset();
                return OzProcResult.OK;
            }
            else
                return base.In(task);
        }

        public override string GetHelpMsg()
        {
            // Adds the 'reset' command to the base help text, in the same HTML form.
            return base.GetHelpMsg() + "<B>reset</B> - Resets the centerpoint<BR>";
        }

        public override OzGPC GetTestGPC()
        {
            return new OzGPC_OzJoystickController(this);
        }
    }
}
