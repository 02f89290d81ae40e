/*
 * Builds the browser views for a servo controller, along with the event payloads and configuration
 * it uses. OzGPC_OzServoController keeps one OzGPC_OzServoController_Motor row per motor: rows
 * come from the device's Motors at construction and from OnMotorRegistered later. Each row holds a
 * name label, a compass and a slider, and tracks its own MotorAngle. Moving a slider, or pressing
 * Set on the most recently registered row, first updates that row; then the panel gathers every
 * row's name and angle and passes them to OzServoController.Go. OzConfigOfServoController holds
 * the start-up DefaultPosition, and the help classes list the sketch, wiring, libraries and parts
 * per board.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.Serialization;

namespace Ozeki
{

    /// <summary>
    /// The count from a showmotorcount message; it is 0 when the count was missing or unparsable.
    /// </summary>
    public class OzMotorCountEventArgs : EventArgs
    {
        public int Count { get; private set; }
        public OzMotorCountEventArgs(int count)
        {
            Count = count;
        }
    }

    /// <summary>
    /// Carries a newly registered motor; OnMotorRegistered is raised with it only once per motor
    /// name.
    /// </summary>
    public class OzServoMotorEventArgs : EventArgs
    {
        public OzekiServoMotor Motor { get; private set; }

        public OzServoMotorEventArgs(OzekiServoMotor motor)
        {
            Motor = motor;
        }
    }

    public class OzSpeedEventArgs : EventArgs
    {
        public double Speed { get; private set; }

        public OzSpeedEventArgs(double speed)
        {
            Speed = speed;
        }
    }
    
    [OzA_NiceTypeName("Servo controller")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your Servo controller device.")]
    [OzA_Icon("ServoControllerTypeIcon.svg")]
    public class OzConfigOfServoController : OzConf_DeviceSerial
    {
        /// <summary>
        /// DefaultPosition defaults to 0, and the form offers -180 to +180.
        /// OzServoController.MotorDetailsReceived passes it into every motor it creates.
        /// </summary>
        [DataMember]
        [OzA_Form("DefaultPosition", Label = "Default position", InitParameters = new object[] { 0, -180, 180 }, GroupBox = "Servo position", TabPage = "General", Description = "This position is used for the Servo during startup.", Popup = "Allowed values range between -180 and +180. Note that you should take into account the range of your servo", CSSStyle = "margin-right: 200px;")]
        public double DefaultPosition { get; set; }

        public OzConfigOfServoController()
            : base()
        {
            DefaultPosition = 0;
        }
    }

    /// <summary>
    /// Represents a ServoController
    /// </summary>
    public class OzGPC_OzServoController : OzGPC_Device
    {
        /// <summary>
        /// _motorTable holds the rendered rows shown by GetTestGPC, while _motorList holds the row
        /// objects whose angles SendCommandFromGUI reads; rows are added to both together.
        /// </summary>
        private OzGPC_List _motorTable;
        /// <summary>
        /// The row of the most recently registered motor; only this row has its Set button wired to
        /// this panel.
        /// </summary>
        private OzGPC_OzServoController_Motor _configLine;
        private List<OzGPC_OzServoController_Motor> _motorList;

        public OzServoController ControlledDevice
        {
            get { return base.ControlledDevice as OzServoController; }
            set { base.ControlledDevice = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzGPC_OzServoController" /> class.
        /// </summary>
        public OzGPC_OzServoController(OzServoController servoController) : base(servoController)
        {
            // Assigned again through the typed setter after base construction. The subscription
            // below lets rows be added for motors reported after the panel exists.
            ControlledDevice = servoController;
            ControlledDevice.OnMotorRegistered += ServoController_OnMotorRegistered;

            _motorList = new List<OzGPC_OzServoController_Motor>();
            _motorTable = new OzGPC_List();
            // Rows for motors known at construction are wired for slider changes; Set is wired
            // only in ServoController_OnMotorRegistered.
            foreach (OzekiServoMotor m in ControlledDevice.Motors.Values)
            {
                var motorToTableLine = new OzGPC_OzServoController_Motor(m);
                // Subscribed after the row's constructor attached its own Navigator_OnClick, so
                // the row has updated MotorAngle before this panel reads it.
                motorToTableLine.MotorNavigator.OnClick += Navigator_OnClick;
                _motorTable.Add(motorToTableLine.ToTableRow());
                _motorList.Add(motorToTableLine);
            }
        }

        public override OzGPC GetInputGPC()
        {
            return null;
        }

        public override OzGPC GetTestGPC()
        {
            // The same _motorTable instance is placed in each test view, so rows appended later by
            // ServoController_OnMotorRegistered appear in it.
            OzGPC_List gpc = new OzGPC_List();
            gpc.Add(_motorTable, "100%", "auto");
            gpc.CSS.Box.Width = "800px";
            gpc.CSSUpdate();
            return gpc;
        }

        /// <summary>
        /// Runs inside the controller's lock on Motors, once per new motor name. The previous
        /// _configLine's slider and Set handlers are detached from this panel before the new row
        /// takes its place; the previous row stays in _motorList and in the table.
        /// </summary>
        private void ServoController_OnMotorRegistered(object sender, OzServoMotorEventArgs e)
        {
            if (_configLine != null)
            {
                _configLine.MotorNavigator.OnClick -= Navigator_OnClick;
                _configLine.SetButton.JS.OnClick -= Set_OnClick;
            }
            _configLine = new OzGPC_OzServoController_Motor(e.Motor);
            _configLine.MotorNavigator.OnClick += Navigator_OnClick;
            _configLine.SetButton.JS.OnClick += Set_OnClick;

            _motorList.Add(_configLine);
            _motorTable.Add(_configLine.ToTableRow());
            _motorTable.Refresh();
        }

        private void Set_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            SendCommandFromGUI();
        }

        private void Navigator_OnClick(object sender, TimelineNavigatorEventArgs e)
        {
            SendCommandFromGUI();
        }

        /// <summary>
        /// Sends one Go with every row's current angle, not just the row that changed. With rows x
        /// at 30 and y at -10, a move on y sends x 30° and y -10° together. Dictionary.Add throws
        /// on a repeated MotorName, and the Count check skips Go when there are no rows.
        /// </summary>
        private void SendCommandFromGUI()
        {
            Dictionary<string, OzRotation> dic = new Dictionary<string, OzRotation>();
            foreach (OzGPC_OzServoController_Motor motor in _motorList)
            {
                dic.Add(motor.MotorName, OzRotation.Degrees(motor.MotorAngle));
            }
            if (dic.Count > 0)
                ControlledDevice.Go(dic);
        }

        private void Update_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            Dictionary<string, OzRotation> dic = new Dictionary<string, OzRotation>();
            foreach (OzGPC_OzServoController_Motor motor in _motorList)
            {
                dic.Add(motor.MotorName, OzRotation.Degrees(motor.MotorAngle));
            }
            if (dic.Count > 0)
                ControlledDevice.Go(dic);
        }

        public override void Dispose()
        {
            // Double-checked under SYNC like the other panels. The device handler is removed
            // first, so later motor registrations no longer reach this panel.
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (ControlledDevice != null)
                {
                    ControlledDevice.OnMotorRegistered -= ServoController_OnMotorRegistered;
                }

                if (_motorList != null)
                {
                    // Each row is detached from this panel and disposed; the row's own Dispose
                    // releases its slider and Set subscriptions.
                    foreach (var motor in _motorList)
                    {
                        motor.MotorNavigator.OnClick -= Navigator_OnClick;
                        motor.Dispose();
                    }
                    _motorList.Clear();
                    _motorList = null;
                }

                if (_configLine != null)
                {
                    _configLine.MotorNavigator.OnClick -= Navigator_OnClick;
                    _configLine.Dispose();
                    _configLine = null;
                }

                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Configuration of the ServoController
    /// </summary>
    public class OzGPC_OzServoController_Config : OzGPC_List
    {
        private OzServoController _servoController;

        public OzGPC_OzServoController_Config(OzServoController servoController)
        {
            _servoController = servoController;
            // Draws grey borders on the left, right and bottom, with extra padding, before
            // applying the style through CSSUpdate.
            CSS.Border.BorderLeft = "5px solid #CECECE";
            CSS.Border.BorderRight = "5px solid #CECECE";
            CSS.Border.BorderBottom = "5px solid #CECECE";
            CSS.Box.Padding = "15px 15px 15px 5px";
            CSSUpdate();
        }
    }

    /// <summary>
    /// Represents a ServoMotor
    /// </summary>
    public class OzGPC_OzServoController_Motor : OzGPC
    {
        private OzGPC_Label _lbMotorName;
        private OzGPC_Compass _compass;
        /// <summary>
        /// The text the Set handler applies; it starts at the motor's minimum angle and is
        /// rewritten by the slider handler.
        /// </summary>
        private string _value;
        private OzGPC_List _navigatorList;
        public string MotorName { get; private set; }
        /// <summary>
        /// The angle in degrees this row will request; SendCommandFromGUI reads it from outside the
        /// row.
        /// </summary>
        public double MotorAngle { get; private set; }
        public OzGPC_TimelineNavigator MotorNavigator { get; private set; }
        public OzGPC_Button SetButton { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzGPC_OzServoController_Motor"/> class.
        /// </summary>
        /// <param name="config">The servomotor</param>
        public OzGPC_OzServoController_Motor(OzekiServoMotor config)
        {
            // Order matters here: createMotorName sets MotorAngle, which createCompass and
            // createSliderBar read, and createSliderBar sets MotorNavigator, which Set_OnClick
            // uses.
            createMotorName(config);
            createCompass();
            createTextBox(config);
            _navigatorList = createSlider(config);
        }

        private void createMotorName(OzekiServoMotor config)
        {
            MotorName = config.Name;
            // MotorAngle starts at CurrentAngle, or at MinAngle when CurrentAngle is null.
            if (config.CurrentAngle != null)
            {
                MotorAngle = config.CurrentAngle.Value;
            }
            else
            {
                MotorAngle = config.MinAngle.Value;
            }
            // The name is shown upper-cased in bold, so axis x gives "Servo <B>X</B>".
            _lbMotorName = new OzGPC_Label(string.Format("Servo <B>{0}</B>", config.Name.ToUpper()), "30px");
            _lbMotorName.CSS.Text.LineHeight = "100px";
            _lbMotorName.CSSUpdate();
        }

        private OzGPC_List createSlider(OzekiServoMotor config)
        {
            OzGPC_List rList = new OzGPC_List();
            rList.ItemDistance = "3px";
            rList.Add(createSliderBar(config));
            rList.Add(createSliderLabels(config));
            // Index 1 is the labels row, added second, stretched to the list's full width.
            rList[1].CSS.Box.Width = "100%";
            rList[1].CSSUpdate();
            return rList;
        }
        private OzGPC createSliderLabels(OzekiServoMotor config)
        {
            OzGPC_List rList = new OzGPC_List();
            rList.Orientation = OzListItemType.Horizontal;
            // The "+#;-#" format signs both ends of the range, so 60 shows "+60" and -60 shows
            // "-60".
            rList.Add(new OzGPC_Label(config.MinAngle.Value.ToString("+#;-#")));
            rList.Add(new OzGPC_Label(config.MaxAngle.Value.ToString("+#;-#")));
            rList.CSS.Box.AlignItems = BoxAlignItems.Center;
            rList.CSS.Box.JustifyContent = BoxJustifyContent.SpaceBetween;
            string width = "200px";
            CSS.Box.Width = width;
            CSS.Box.Height = width;
            CSS.Box.MaxHeight = width;
            CSS.Box.MaxWidth = width;
            rList.CSSUpdate();
            return rList;
        }

        private OzGPC createSliderBar(OzekiServoMotor config)
        {
            MotorNavigator = new OzGPC_TimelineNavigator();
            // With oninput the handlers fire while the thumb is dragged, so the compass follows it
            // and the panel can send a Go at each step.
            MotorNavigator.EventType = "oninput";
            // The slider limits come from the motor's MinAngle and MaxAngle; Set_OnClick clamps to
            // these same limits.
            MotorNavigator.Min = config.MinAngle.Value;
            MotorNavigator.Max = config.MaxAngle.Value;
            MotorNavigator.Value = MotorAngle;
            // Attached during construction, so it comes ahead of the panel's own subscription to
            // this slider.
            MotorNavigator.OnClick += Navigator_OnClick;
            // The step is given as text; 0.01 matches the two decimals SendCommand writes.
            MotorNavigator.Step = "0.01";
            MotorNavigator.CSS.Box.Width = "300px";
            MotorNavigator.CSS.Box.MarginTop = "35px";
            MotorNavigator.Width = 300;
            return MotorNavigator;
        }


        private void createCompass()
        {
            _compass = new OzGPC_Compass("100px");
            // The compass receives the negated angle against a 90 degree home, so MotorAngle 30
            // sets -30 degrees.
            _compass.HomeAngle = OzRotation.Degrees(90);
            _compass.SetAngle(OzRotation.Degrees(-1 * MotorAngle));
        }

        private void createTextBox(OzekiServoMotor config)
        {
            // _value starts as the motor's minimum angle, so Set before any slider move applies
            // that minimum.
            _value = config.MinAngle.Value.ToString();
            SetButton = new OzGPC_Button("Set");
            SetButton.JS.OnClick += Set_OnClick;
        }

        private void Set_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            double angle;
            // An unparsable _value leaves the row unchanged.
            if (!OzCommonStrings.TryToDoubleInvariant(_value, out angle)) return;

            MotorAngle = angle;
            // Values outside the slider limits are clamped: with limits 0 and 180, 200 becomes 180
            // and -5 becomes 0.
            if (MotorAngle < MotorNavigator.Min)
            {
                MotorAngle = MotorNavigator.Min;
            }
            else if (MotorAngle > MotorNavigator.Max)
            {
                MotorAngle = MotorNavigator.Max;
            }
            _compass.SetAngle(OzRotation.Degrees(-1 * MotorAngle));
            // Only the row's slider, compass and MotorAngle are updated here; sending is left to
            // the panel's Set handler for the row it wired.
            MotorNavigator.Value = MotorAngle;
            MotorNavigator.Refresh();
        }

        /// <summary>
        /// Converting motor to a table line
        /// </summary>
        /// <returns>Gadget panel container</returns>
        public OzGPC ToTableRow()
        {
            // Builds a new vertical list on each call, around the same label, compass and slider
            // instances.
            OzGPC_List rList = new OzGPC_List();
            rList.Orientation = OzListItemType.Vertical;
            rList.AddItems(new OzGPC[] { _lbMotorName, _compass, _navigatorList });
            return rList;
        }

        private void Navigator_OnClick(object sender, TimelineNavigatorEventArgs e)
        {
            // The navigator's Index is taken directly as the angle in degrees; _value is updated
            // so a later Set reapplies this angle.
            MotorAngle = e.Index;
            _compass.SetAngle(OzRotation.Degrees(-1 * MotorAngle));
            _value = MotorAngle.ToString();
        }

        public override void Dispose()
        {
            // Each handler is removed before its control is disposed, and the properties are
            // nulled so the teardown runs once.
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (SetButton != null)
                {
                    SetButton.JS.OnClick -= Set_OnClick;
                    SetButton.Dispose();
                    SetButton = null;
                }
                if (MotorNavigator != null)
                {
                    MotorNavigator.OnClick -= Navigator_OnClick;
                    MotorNavigator.Dispose();
                    MotorNavigator = null;
                }

                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Help entries for the Arduino Mega 2560 servo sketch, with its wiring picture, libraries and
    /// parts.
    /// </summary>
    public class OzServoController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            return new string[] { "OzServoController.ino" };
        }
        public override string[] Wiring()
        {
            return new string[] { "Servo_Mega.png" };
        }
        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzServoController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Mega 2560", "Servo Motor(s)" };
        }
    }
    
    /// <summary>
    /// Help entries for the Arduino Nano, in the same four lists as the Mega entry.
    /// </summary>
    public class OzServoController_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzServoController.ino" };
        }
        public override string[] Wiring()
        {
            return new string[] { "Servo_Nano.png" };
        }
        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzServoController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Nano", "Servo Motor(s)" };
        }
    }
    
    /// <summary>
    /// Help entries for the Arduino Uno, in the same four lists as the Mega entry.
    /// </summary>
    public class OzServoController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzServoController.ino" };
        }
        public override string[] Wiring()
        {
            return new string[] { "Servo_Uno.png" };
        }
        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzServoController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Uno", "Servo Motor(s)" };
        }
    }


    /// <summary>
    /// Help entries for the Ozeki Matrix board, which has its own sketch, wiring picture and servo
    /// module part.
    /// </summary>
    public class OzServoController_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino()
        {
            return new string[] { "OzMatrixServo.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "Servo_Matrix.png" };
        }
        
        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzServoController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Ozeki Servo Module", "Servo Motor(s)" };
        }
    }

   
}
