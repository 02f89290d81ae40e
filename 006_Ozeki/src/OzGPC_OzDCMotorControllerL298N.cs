/*
 * Builds the test panel for a DC motor controller: a Stop button, min and max threshold inputs,
 * speed sliders for motors A and B with a sync option, and an acceleration slider with an on/off
 * switch. Slider and checkbox handlers only change labels and the other slider on the page. Speeds
 * reach the device only when Update is pressed, while Stop and the threshold Send buttons call the
 * controller at once. GetTestGPC must run first, because it creates every control the handlers
 * read.
 */
using System;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_OzDCMotorControllerL298N : OzGPC_Device
    {
        /// <summary>
        /// Controller passed to the constructor; every Send call in the handlers goes through it.
        /// </summary>
        OzDCMotorControllerL298N DcMotorController;

        public OzGPC_OzDCMotorControllerL298N(OzDCMotorControllerL298N dcMotorControllerInstance) : base(dcMotorControllerInstance)
        {
            this.DcMotorController = dcMotorControllerInstance;
        }

        public override OzGPC GetInputGPC()
        {
            // This device has no input panel, so null is returned.
            return null;
        }

        /// <summary>
        /// The controls below are created by the Create* methods during GetTestGPC and read later
        /// by the handlers. They stay null until then, which is why Dispose checks each one.
        /// </summary>
        private OzGPC_TimelineNavigator _speedNavigatorA;
        private OzGPC_TimelineNavigator _accelNavigator;
        private OzGPC_SwitchButton _accelSwitch;
        private OzGPC_Label _lbCurrentSpeedA;
        private OzGPC_Label _lbCurrentSpeedB;
        private OzGPC_Label _lbCurrentAccel;
        private OzGPC_Label _lbSpeedNavMin;
        private OzGPC_Label _lbSpeedNavMax;
        private OzGPC_Label _lbSpeedNavCenter;
        private OzGPC_TextBox _tbMinThreshold;
        private OzGPC_TextBox _tbMaxThreshold;
        OzGPC_Button btnUpdate, btnMinThreshold, btnMaxThreshold, btStop;
        /// <summary>
        /// Last accepted thresholds, starting at -100 and 100 in CreateSpeedList; both feed the
        /// centre label of the speed scale.
        /// </summary>
        private double _minValue;
        private double _maxValue;
        private OzGPC_TimelineNavigator _speedNavigatorB;
        private OzGPC_CheckBox _syncCheckBox;

        /// <summary>
        /// Rows are stacked in the order Stop, min threshold, max threshold, speed, acceleration,
        /// with Update added last. Calling this again replaces the stored controls with new ones.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            OzGPC_List l = new OzGPC_List();           
            l.ItemDistance = "15px";

            l.Add(CreateBreakList());
            l.Add(CreateMinThresholdList());
            l.Add(CreateMaxThresholdList());
            l.Add(CreateSpeedList());
            l.Add(CreateAccelList());

            l.CSS.Box.MarginBottom = "15px";
            l.CSS.Box.Padding = "30px";
            l.CSS.Border.Border = "5px solid #CECECE";
            l.CSSUpdate();

            btnUpdate = new OzGPC_Button("Update");
            // Update_OnClick reads all three sliders, so this button is what sends the chosen
            // speeds.
            btnUpdate.JS.OnClick += Update_OnClick;
            l.Add(btnUpdate);

            return l;
        }


        #region UI

        /// <summary>
        /// The textbox and button are kept in fields so BtnMinThreshold_OnClick can read the typed
        /// value and Dispose can unhook the button.
        /// </summary>
        private OzGPC CreateMinThresholdList()
        {
            OzGPC_Label lbSend = new OzGPC_Label("Min. Threshold: ");
            lbSend.CSS.Box.Width = "160px";
            lbSend.CSS.Text.FontSize = "20px";
            lbSend.CSS.Text.FontWeight = OzFontWeight.Bold;
            lbSend.CSSUpdate();
            _tbMinThreshold = new OzGPC_TextBox();
            btnMinThreshold = new OzGPC_Button("Send");
            btnMinThreshold.JS.OnClick += BtnMinThreshold_OnClick;
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.OU_Horizontal;
            l.Add(lbSend);
            l.Add(_tbMinThreshold);
            l.Add(btnMinThreshold);

            return l;
        }
        /// <summary>
        /// Same layout as the min row; the handler differs only in which bound it changes.
        /// </summary>
        private OzGPC CreateMaxThresholdList()
        {
            OzGPC_Label lbSend = new OzGPC_Label("Max. Threshold: ");
            lbSend.CSS.Box.Width = "160px";
            lbSend.CSS.Text.FontSize = "20px";
            lbSend.CSS.Text.FontWeight = OzFontWeight.Bold;
            lbSend.CSSUpdate();
            _tbMaxThreshold = new OzGPC_TextBox();
            btnMaxThreshold = new OzGPC_Button("Send");
            btnMaxThreshold.JS.OnClick += BtnMaxThreshold_OnClick;
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.OU_Horizontal;
            l.Add(lbSend);
            l.Add(_tbMaxThreshold);
            l.Add(btnMaxThreshold);

            return l;
        }
        /// <summary>
        /// One-button row; pressing Stop calls SendStop straight away.
        /// </summary>
        private OzGPC CreateBreakList()
        {
            OzGPC_Label lBreak = new OzGPC_Label("Stop:");
            lBreak.CSS.Text.FontSize = "20px";
            lBreak.CSS.Text.FontWeight = OzFontWeight.Bold;
            lBreak.CSSUpdate();

            btStop = new OzGPC_Button("Stop");
            btStop.JS.OnClick += BtStop_OnClick;

            OzGPC_List lb = new OzGPC_List();
            lb.Orientation = OzListItemType.OU_Horizontal;
            lb.ItemDistance = "15px";
            lb.Add(lBreak);
            lb.Add(btStop);

            return lb;
        }

        /// <summary>
        /// Builds both speed sliders, ranging -100 to 100 in 0.01 steps, with their value labels,
        /// the shared min/centre/max scale and the sync checkbox.
        /// </summary>
        private OzGPC CreateSpeedList()
        {
            OzGPC_Label lSpeed = new OzGPC_Label("Speed");
            lSpeed.CSS.Text.FontSize = "20px";
            lSpeed.CSS.Text.FontWeight = OzFontWeight.Bold;
            lSpeed.CSSUpdate();

            _speedNavigatorA = new OzGPC_TimelineNavigator();
            // Only the two speed sliders set EventType to "oninput"; the acceleration slider keeps
            // its default.
            _speedNavigatorA.EventType = "oninput";
            _speedNavigatorA.OnClick += SpeedNavigatorA_OnClick;
            _speedNavigatorA.Min = -100;
            _speedNavigatorA.Max = 100;
            _speedNavigatorA.Step = "0.01";
            _lbCurrentSpeedA = new OzGPC_Label("Current speed of motor A: " + _speedNavigatorA.Value.ToString());
            _lbCurrentSpeedA.SocketLinkEnabled = true;

            _speedNavigatorB = new OzGPC_TimelineNavigator();
            _speedNavigatorB.EventType = "oninput";
            _speedNavigatorB.OnClick += _speedNavigatorB_OnClick;
            _speedNavigatorB.Min = -100;
            _speedNavigatorB.Max = 100;
            _speedNavigatorB.Step = "0.01";
            _lbCurrentSpeedB = new OzGPC_Label("Current speed of motor B: " + _speedNavigatorA.Value.ToString());
            _lbCurrentSpeedB.SocketLinkEnabled = true;

            // The starting thresholds match the slider bounds, so the centre label begins at (100
            // + -100) / 2 = 0.
            _minValue = -100;
            _maxValue = 100;
            // The percent format multiplies by 100 and gives each section its own sign: -1.0
            // becomes "-100%", 0.0 becomes "+0%" and 1.0 becomes "+100%".
            _lbSpeedNavMin = new OzGPC_Label((-1.0).ToString("+#%;-#%;+0%"));
            _lbSpeedNavCenter = new OzGPC_Label((0.0).ToString("+#%;-#%;+0%"));
            _lbSpeedNavMax = new OzGPC_Label(1.0.ToString("+#%;-#%;+0%"));
            OzGPC_List l = new OzGPC_List();            
            l.Orientation = OzListItemType.OU_Horizontal;
            l.Add(_lbSpeedNavMin);
            l.Add(_lbSpeedNavCenter);
            l.Add(_lbSpeedNavMax);
            l.CSS.Box.AlignItems = BoxAlignItems.Vertical_center;
            l.CSS.Box.JustifyContent = BoxJustifyContent.Space_between;
            l.CSSUpdate();

            OzGPC_List lr = new OzGPC_List();
            lr.Add(_speedNavigatorA);
            lr.Add(l);
            // Widening the scale row to 100% spreads the min, centre and max labels across the
            // slider's width.
            lr[1].CSS.Box.Width = "100%";
            lr[1].CSSUpdate();

            OzGPC_List lr_ = new OzGPC_List();
            lr_.Add(_speedNavigatorB);
            lr_.Add(l);
            lr_[1].CSS.Box.Width = "100%";
            lr_[1].CSSUpdate();

            // The checkbox starts checked, so slider B starts disabled and follows slider A.
            _syncCheckBox = new OzGPC_CheckBox(true);
            _syncCheckBox.OnChecked += SyncCheckBox_OnChecked;
            _syncCheckBox.OnUnChecked += SyncCheckBox_OnUnChecked;
            _speedNavigatorB.Enabled = false;

            OzGPC_List gpc_Speed = new OzGPC_List();
            gpc_Speed.Orientation = OzListItemType.OU_Vertical;
            gpc_Speed.ItemDistance = "15px";
            gpc_Speed.Add(lSpeed);
            gpc_Speed.Add_LabeledGPC("Sync motors:", _syncCheckBox, "auto", "auto");
            gpc_Speed.Add(_lbCurrentSpeedA);
            gpc_Speed.Add(lr);
            gpc_Speed.Add(_lbCurrentSpeedB);
            gpc_Speed.Add(lr_);

            return gpc_Speed;
        }

        /// <summary>
        /// Unchecking lets slider B be moved independently.
        /// </summary>
        private void SyncCheckBox_OnUnChecked(object sender, OzEventArgs<OzHttpRequestParams> e)
        {
            _speedNavigatorB.Enabled = true;
            _speedNavigatorB.Refresh();
        }

        /// <summary>
        /// Checking copies A's current value into B, so the next Update sends the same speed for
        /// both motors.
        /// </summary>
        private void SyncCheckBox_OnChecked(object sender, OzEventArgs<OzHttpRequestParams> e)
        {
            _speedNavigatorB.Enabled = false;
            _speedNavigatorB.Value = _speedNavigatorA.Value;
            _speedNavigatorB.Refresh();
        }

        /// <summary>
        /// The switch starts off, so Update sends -1 for acceleration until the user turns it on.
        /// The slider ranges from 0 to 100.
        /// </summary>
        private OzGPC CreateAccelList()
        {
            OzGPC_Label lAccel = new OzGPC_Label("Acceleration");
            lAccel.CSS.Text.FontSize = "20px";
            lAccel.CSS.Box.PaddingRight = "15px";
            lAccel.CSS.Text.FontWeight = OzFontWeight.Bold;
            lAccel.CSSUpdate();

            _accelSwitch = new OzGPC_SwitchButton();
            _accelSwitch.IsChecked = false;
            OzGPC_List lb = new OzGPC_List();
            lb.Orientation = OzListItemType.OU_Horizontal;
            lb.ItemDistance = "5px";
            lb.Add(lAccel);
            lb.Add(_accelSwitch);
            lb.Add(new OzGPC_Label("(Send acceleration info or not)", "10px"));

            _accelNavigator = new OzGPC_TimelineNavigator();
            _accelNavigator.OnClick += AccelNavigator_OnClick;
            _accelNavigator.Min = 0;
            _accelNavigator.Max = 100;
            _accelNavigator.Step = "0.01";
            _lbCurrentAccel = new OzGPC_Label("Current acceleration: " + _accelNavigator.Value.ToString());
            OzGPC_List lt = new OzGPC_List();
            lt.Orientation = OzListItemType.OU_Horizontal;
            lt.Add(new OzGPC_Label("0"));
            lt.Add(new OzGPC_Label("100"));
            lt.CSS.Box.AlignItems = BoxAlignItems.Vertical_center;
            lt.CSS.Box.JustifyContent = BoxJustifyContent.Space_between;
            lt.CSSUpdate();

            OzGPC_List lTimeline = new OzGPC_List();
            lTimeline.Add(_accelNavigator);
            lTimeline.Add(lt);
            lTimeline[1].CSS.Box.Width = "100%";
            lTimeline[1].CSSUpdate();

            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.OU_Vertical;
            l.ItemDistance = "15px";
            l.Add(lb);
            l.Add(_lbCurrentAccel);
            l.Add(lTimeline);

            return l;
        }

        #endregion


        #region Handlers

        /// <summary>
        /// Input that fails to parse, or that is at or above slider A's max, is ignored. A negative
        /// value becomes slider A's lower bound; otherwise the bound stays 0. Example: entering -40
        /// sets Min to -40, sends "-40.00", shows "-40%", and with a max of 100 the centre becomes
        /// (100 - 40) / 2 = 30, shown as "+30%". Entering 20 leaves Min at 0 and sends "20.00".
        /// </summary>
        private void BtnMinThreshold_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            double d = 0; 
            if (OzCommonStrings.TryToDoubleInvariant(_tbMinThreshold.Value, out d))
            {
                if (d >= _speedNavigatorA.Max)
                {
                    return;
                }
                _minValue = d;
                if (_minValue < 0)
                {
                    _speedNavigatorA.Min = _minValue;
                }
                else
                {
                    _speedNavigatorA.Min = 0;
                }
                // Formats with two decimals in the current culture, then swaps a comma for a dot.
                // In a comma culture, 12.5 becomes "12,50" and then "12.50".
                string min = string.Format("{0:0.00}", _minValue);
                min = min.ToString().Replace(",", ".");
                DcMotorController.SendMinThreshold(min);
                // This format has no % specifier, so the value is not multiplied; the value is
                // already in percent units and "%" is appended as text.
                _lbSpeedNavMin.Text = (_minValue).ToString("+#;-#;+0") + "%";
                _lbSpeedNavCenter.Text = ((_maxValue + _minValue) / 2).ToString("+#;-#;+0") + "%";
                _speedNavigatorA.Refresh();
                _lbSpeedNavMin.Refresh();
                _lbSpeedNavCenter.Refresh();
            }
        }
        /// <summary>
        /// Input that fails to parse, or that is at or below slider A's min, is ignored. Only
        /// values above 100 widen slider A; slider B keeps its own range. Example: entering 80
        /// keeps Max at 100, sends "80.00", shows "+80%", and with a min of -100 the centre becomes
        /// (80 - 100) / 2 = -10.
        /// </summary>
        private void BtnMaxThreshold_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            double d = 0;
            if (OzCommonStrings.TryToDoubleInvariant(_tbMaxThreshold.Value, out d))
            {
                if (d <= _speedNavigatorA.Min)
                {
                    return;
                }
                _maxValue = d;
                if (_maxValue > 100)
                {
                    _speedNavigatorA.Max = _maxValue;
                }
                else
                {
                    _speedNavigatorA.Max = 100;
                }
                string max = string.Format("{0:0.00}", _maxValue);
                max = max.ToString().Replace(",", ".");
                DcMotorController.SendMaxThreshold(max);
                _lbSpeedNavMax.Text = (_maxValue).ToString("+#;-#;+0") + "%";
                _lbSpeedNavCenter.Text = ((_maxValue + _minValue) / 2).ToString("+#;-#;0") + "%";
                _speedNavigatorA.Refresh();
                _lbSpeedNavMax.Refresh();
                _lbSpeedNavCenter.Refresh();                
            }
        }

        private void BtStop_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            DcMotorController.SendStop();
        }

        /// <summary>
        /// e.Index carries the slider's new value. With sync on, it is copied to slider B before
        /// A's label is updated.
        /// </summary>
        private void SpeedNavigatorA_OnClick(object sender, TimelineNavigatorEventArgs e)
        {
            if (_syncCheckBox.Value)
            {
                _speedNavigatorB.Value = e.Index;
                _speedNavigatorB.Refresh();
            }
            _lbCurrentSpeedA.Text = "Current speed of motor A: " + e.Index.ToString();
            _lbCurrentSpeedA.Refresh();
        }

        /// <summary>
        /// Only the label changes; B's value is read when Update is pressed.
        /// </summary>
        private void _speedNavigatorB_OnClick(object sender, TimelineNavigatorEventArgs e)
        {
            _lbCurrentSpeedB.Text = "Current speed of motor B: " + e.Index.ToString();
            _lbCurrentSpeedB.Refresh();
        }

        private void AccelNavigator_OnClick(object sender, TimelineNavigatorEventArgs e)
        {
            _lbCurrentAccel.Text = "Current acceleration: " + e.Index.ToString();
            _lbCurrentAccel.Refresh();
        }

        /// <summary>
        /// Both speeds come from the sliders' current values. When the acceleration switch is off,
        /// -1 is passed in place of the acceleration value.
        /// </summary>
        private void Update_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_accelSwitch.IsChecked)
            {
                DcMotorController.SendSet(_speedNavigatorA.Value, _speedNavigatorB.Value, _accelNavigator.Value);
            }
            else
            {
                DcMotorController.SendSet(_speedNavigatorA.Value, _speedNavigatorB.Value, -1);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Maps true to "1" and false to "0".
        /// </summary>
        private string BoolToString(bool flag)
        {
            if (flag)
            {
                return "1";
            }
            else
            {
                return "0";
            }

        }

        #endregion


        #region Dispose
        /// <summary>
        /// The check before the lock returns cheaply once disposed. The check inside the lock
        /// covers another thread finishing disposal in between. Handlers are removed so these
        /// controls no longer call back into this panel. Each null check covers the case where
        /// GetTestGPC never ran. base.Dispose runs while SYNC is still held.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if(btnUpdate != null)
                {
                    btnUpdate.JS.OnClick -= Update_OnClick;
                }
                if (btnMinThreshold != null)
                {
                    btnMinThreshold.JS.OnClick -= BtnMinThreshold_OnClick;
                }
                if (btnMaxThreshold != null)
                {
                    btnMaxThreshold.JS.OnClick -= BtnMaxThreshold_OnClick;
                }
                if (btStop != null)
                {
                    btStop.JS.OnClick -= BtStop_OnClick;
                }
                if (_speedNavigatorA != null)
                {
                    _speedNavigatorA.OnClick -= SpeedNavigatorA_OnClick;
                }
                if (_accelNavigator != null)
                {
                    _accelNavigator.OnClick -= AccelNavigator_OnClick;
                }


                base.Dispose();
            }
        }
        #endregion
    }
}
