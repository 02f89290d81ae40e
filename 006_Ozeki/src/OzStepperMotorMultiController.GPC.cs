namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents the step response event arguments.
    /// </summary>
    public class StepMRespEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the dictionary of completed steps for each axis.
        /// </summary>
        /// <value>
        /// The dictionary of completed steps for each axis.
        /// </value>
        public Dictionary<Axs.Name, int> CompletedSteps { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StepMRespEventArgs"/> class.
        /// </summary>
        /// <param name="steps">The dictionary of completed steps for each axis.</param>
        public StepMRespEventArgs(Dictionary<Axs.Name, int> steps)
        {
            // The dictionary is stored by reference, so later changes by the caller show through
            // CompletedSteps.
            this.CompletedSteps = steps;
        }
    }

    /// <summary>
    /// Represents the stop response event arguments.
    /// </summary>
    public class StopRespEventArgs : EventArgs { }

    /// <summary>
    /// Represents a GPC for controlling stepper motors using an OzStepperMotorMultiController device.
    /// </summary>
    public class OzGPC_OzStepperMotorMultiController : OzGPC_Device
    {
        private OzGPC_ComboBox _cboxSpeed;
        private List<OzGPC_ComboBox> _cboxSteps;
        private List<OzGPC_ComboBox> _cboxDirection;
        private List<OzGPC_TextBox> _eboxSteps;
        private List<OzGPC_CheckBox> _checkEnable;
        private OzGPC_Button _btGo;
        private OzGPC_Button _btStop;
        private OzGPC_Button _btStopForce;
        private OzGPC_Button _btInf;
        private OzGPC_ComboBox _cbAxes;
        private OzGPC_ComboBox _cbEnd;
        private OzGPC_ComboBox _cbState;
        private OzGPC_SwitchButton _easSwitch;
        private OzGPC_Button _btnSendEnable;
        private OzGPC_Button _btnSendEndStop;

        /// <summary>
        /// Gets or sets the MotorController property.
        /// </summary>
        /// <value>
        /// An instance of the <see cref="OzStepperMotorMultiController"/> class.
        /// </value>
        public OzStepperMotorMultiController MotorController { get; set; }

        /// <summary>
        /// Represents the desired enable state of the motor.
        /// </summary>
        private MotorEnabledOption _desiredEnableState = MotorEnabledOption.DefaultPolicy;

        /// <summary>
        /// Initializes a new instance of the <see cref="OzGPC_OzStepperMotorMultiController"/> class.
        /// </summary>
        /// <param name="stepperMotorMultiControllerInstance">The instance of <see cref="OzStepperMotorMultiController"/> associated with this GPC.</param>
        public OzGPC_OzStepperMotorMultiController(OzStepperMotorMultiController stepperMotorMultiControllerInstance) : base(stepperMotorMultiControllerInstance)
        {
            // The base also receives the instance. This property keeps the typed reference needed
            // for the controller-specific calls.
            this.MotorController = stepperMotorMultiControllerInstance;
        }

        /// <summary>
        /// Gets the input GPC (control panel) for the OzGPC_OzStepperMotorMultiController device.
        /// </summary>
        /// <returns>
        /// An OzGPC_Null object representing the input GPC (control panel).
        /// </returns>
        public override OzGPC GetInputGPC()
        {
            // This device has no input panel. An empty control is returned so callers always get a
            // non-null OzGPC.
            return new OzGPC_Null();
        }

        /// <summary>
        /// Gets the test GPC for the OzStepperMotorMultiController.
        /// </summary>
        /// <returns>The test GPC for the OzStepperMotorMultiController.</returns>
        public override OzGPC GetTestGPC()
        {
            // Building the Control tab creates every field the motor handlers read. The EndStop
            // tab creates the combos that SendEndStop_OnClick reads.
            var tb = new OzGPC_TabControl();
            tb.AddTab(this.createTabPageControl());
            tb.AddTab(this.createTabPageEndStop());
            return tb;
        }

        /// <summary>
        /// Creates a device information control.
        /// </summary>
        /// <returns>An OzGPC object representing the device information control.</returns>
        private OzGPC CreateDeviceInfo()
        {
            var lbIDVal = new OzGPC_Label(this.MotorController.ID, OzSize.FONT_16PX, true);
            var dev = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = OzSize.PADDING_10PX,
            };
            dev.AddItems(new OzGPC_Label("Device ID: ", OzSize.FONT_14PX), lbIDVal);
            dev.CSS.Box.PaddingBottom = OzSize.PADDING_20PX;
            dev.CSSUpdate();
            return dev;
        }

        /// <summary>
        /// Stops the motor urgently.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event data containing information about the AJAX update.</param>
        private void _btStopForce_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            this.MotorController.StopUrgent();
        }

        /// <summary>
        /// Moves the motors to infinity.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void btInf_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Starts continuous motion. Each axis whose step selection is nonzero runs toward the
            // end stop that matches its direction: "-" goes to Min and anything else goes to Max.
            // Here the step count only switches an axis on or off, and the exact-steps text box is
            // not read.
            var dic = new Dictionary<Axs.Name, XLimit.Name>();
            int spd = 0;
            List<XLimit.Name> limNames = new List<XLimit.Name>();
            int[] stepExactVals = new int[6];

            for (int i = 0; i < 6; i++)
            {
                // Any step box that does not parse as an integer, including the "infinite" option,
                // ends the handler for all six axes before anything is sent.
                if (!int.TryParse(this._cboxSteps[i].Value, out int stepExactVal)) return;
                stepExactVals[i] = stepExactVal;

                // Speed is read from the same shared box on every pass, so a bad value aborts
                // before any axis is sent.
                if (!int.TryParse(this._cboxSpeed.Value, out spd)) return;

                if (this._cboxDirection[i].Value.Equals("-"))
                    limNames.Add(XLimit.Name.Min);
                else
                    limNames.Add(XLimit.Name.Max);
            }

            // Axes left at 0 are left out of the dictionary, so StepToInfinity receives only the
            // moving axes. For example, X=100 "+", Y=0 and Z=10 "-" give {X: Max, Z: Min}.
            if (stepExactVals[0] != 0) dic.Add(Axs.Name.X, limNames[0]);
            if (stepExactVals[1] != 0) dic.Add(Axs.Name.Y, limNames[1]);
            if (stepExactVals[2] != 0) dic.Add(Axs.Name.Z, limNames[2]);
            if (stepExactVals[3] != 0) dic.Add(Axs.Name.A, limNames[3]);
            if (stepExactVals[4] != 0) dic.Add(Axs.Name.B, limNames[4]);
            if (stepExactVals[5] != 0) dic.Add(Axs.Name.C, limNames[5]);
            // _desiredEnableState starts as DefaultPolicy and is changed only by the enable and
            // disable handlers. The "Enable after steps" switch plays no part here.
            this.MotorController.StepToInfinity(dic, spd, 0, this._desiredEnableState);
        }

        /// <summary>
        /// Event handler for the "Enable" checkbox click event.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event arguments.</param>
        private void CbMotorEnable(object sender, EventArgs e)
        {
            // The choice is stored before the command is sent, so later Step to infinity runs
            // carry it as well.
            this._desiredEnableState = MotorEnabledOption.Enabled;
            this.EnableMotor();
        }

        /// <summary>
        /// Disables the motor when the click event occurs.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event arguments.</param>
        private void CbMotorDisable(object sender, EventArgs e)
        {
            // Stored first for the same reason: later Step to infinity runs pass it on.
            this._desiredEnableState = MotorEnabledOption.Disabled;
            this.DisableMotor();
        }

        /// <summary>
        /// Handles the click event of the SendEndStop button.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event data.</param>
        private void SendEndStop_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Enum.Parse throws when the combo text is not an Axs.Name member name. The axis combo
            // items X to C match the members used in this class, so renaming either side breaks
            // this call.
            Axs.Name axis = (Axs.Name)Enum.Parse(typeof(Axs.Name), this._cbAxes.Value);
            // The end combo offers "Min" and "Max", which must stay spelled as the XLimit.Name
            // members or Enum.Parse throws.
            XLimit.Name limitType = (XLimit.Name)Enum.Parse(typeof(XLimit.Name), this._cbEnd.Value);
            // Any state text not matched below leaves NotMonitored, so an unknown value turns
            // watching off instead of failing.
            OzEndStopWatchMode mode = OzEndStopWatchMode.NotMonitored;

            switch (this._cbState.Value)
            {
                case "Enable":
                    // "Enable" maps to ReportAndStop rather than to a plain on state. This matches
                    // state 1 in the tooltip: stop at the endstop and report.
                    mode = OzEndStopWatchMode.ReportAndStop;
                    break;
                case "Disable":
                    mode = OzEndStopWatchMode.NotMonitored;
                    break;
                case "Report Only":
                    mode = OzEndStopWatchMode.ReportOnly;
                    break;
            }

            this.MotorController.SendWatchEndStop(axis, limitType, mode);
        }

        /// <summary>
        /// Handles the click event of the btGo button.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event data containing information about the update.</param>
        private void btGo_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Always sends all six axes, zeros included. Each value is a signed step count, and a
            // non-numeric step or speed selection aborts the whole command.
            var dic = new Dictionary<Axs.Name, int>();
            int spd = 0;
            List<int> stepVals = new List<int>();

            for (int i = 0; i < 6; i++)
            {
                // stepVal is the option complete step value selected, we always have at least a black option of 0
                if (!int.TryParse(this._cboxSteps[i].Value, out int stepVal)) return;

                // stepExactVal is the exact value selected by the user, we also have a default blank text as ""
                if (!int.TryParse(this._eboxSteps[i].Value, out int stepExactVal)) stepExactVal = 0;

                // If exactVal is empty, we will just use the 0 based step value
                // If exactVal is given, we'll have the non-zero value
                if (stepExactVal != 0) stepVal = stepExactVal;

                // Speed comes from the single shared box. Parsing it inside the loop means a bad
                // value aborts on the first axis.
                if (!int.TryParse(this._cboxSpeed.Value, out spd)) return;

                // The sign carries the direction. Combo 100 with text "250" and "-" gives -250.
                // Combo 100 with blank text and "+" gives 100. A negative exact value is flipped
                // again, so "-50" with "-" gives 50.
                if (this._cboxDirection[i].Value.Equals("-"))
                    stepVals.Add(-stepVal);
                else
                    stepVals.Add(stepVal);
            }
            // Every axis is added even when its value is 0. Dictionary.Add throws on a repeated
            // key, so each axis name may appear only once.
            dic.Add(Axs.Name.X, stepVals[0]);
            dic.Add(Axs.Name.Y, stepVals[1]);
            dic.Add(Axs.Name.Z, stepVals[2]);
            dic.Add(Axs.Name.A, stepVals[3]);
            dic.Add(Axs.Name.B, stepVals[4]);
            dic.Add(Axs.Name.C, stepVals[5]);

            // The "Enable after steps" switch decides the motor state after the move, Enabled when
            // on and Disabled when off. This handler never sends DefaultPolicy, unlike btInf.
            if (this._easSwitch.IsChecked)
            {
                this.MotorController.Step(dic, spd, MotorEnabledOption.Enabled);
            }
            else
            {
                this.MotorController.Step(dic, spd, MotorEnabledOption.Disabled);
            }
        }

        /// <summary>
        /// Handles the click event of the "btStop" button.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event data.</param>
        private void btStop_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Stop and Force stop both call StopUrgent, so the two buttons send the same request.
            this.MotorController.StopUrgent();
        }

        /// <summary>
        /// Disables the motor.
        /// </summary>
        private void DisableMotor()
        {
            this.MotorController.DisableMotors();
        }

        /// <summary>
        /// Enables the motor of the specified OzStepperMotorMultiController instance.
        /// </summary>
        private void EnableMotor()
        {
            this.MotorController.EnableMotors();
        }

        /// <summary>
        /// Creates a speed control panel.
        /// </summary>
        /// <returns>A OzGPC object representing the speed control panel.</returns>
        private OzGPC createSpeed()
        {
            var wholePanel = new OzGPC_List() { ItemDistance = OzSize.PADDING_10PX };

            // list for speed option
            var speed = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = OzSize.PADDING_10PX
            };
            var lbSpeed = new OzGPC_Label("Speed (steps/sec):");
            speed.Add(lbSpeed, OzSize.WIDTH_170PX);
            // btGo and btInf read this box on every click, so createSpeed must have run before any
            // button can fire.
            this._cboxSpeed = new OzGPC_ComboBox("speed");
            this.fillSpeedComboBox(this._cboxSpeed);
            speed.Add(this._cboxSpeed);
            wholePanel.Add(speed);

            return wholePanel;
        }

        /// <summary>
        /// Creates a direction ComboBox control.
        /// </summary>
        /// <param name="i">The index of the ComboBox control.</param>
        /// <returns>The direction ComboBox control.</returns>
        private OzGPC createDirection(int i)
        {
            // Index i is valid only because the list holds exactly i entries before this Add. The
            // three builders must therefore be called once per axis, in order 0 to 5.
            this._cboxDirection.Add(new OzGPC_ComboBox("direction"));
            this._cboxDirection[i].AddOption(new OzGPC_Option("-", "-", false));
            this._cboxDirection[i].AddOption(new OzGPC_Option("+", "+", false));
            this._cboxDirection[i].SelectedIndex = 0;
            this._cboxDirection[i].CSS.Text.FontWeight = OzFontWeight.Bold;
            this._cboxDirection[i].CSSUpdate();
            return this._cboxDirection[i];
        }

        /// <summary>
        /// Creates a step ComboBox control based on the specified index.
        /// </summary>
        /// <param name="i">The index of the ComboBox.</param>
        /// <returns>An OzGPC object representing the step ComboBox control.</returns>
        private OzGPC createCheckBox(int i)
        {
            this._cboxSteps.Add(new OzGPC_ComboBox("steps"));
            // "0" is added first so that it sits at index 0 and every axis starts idle. Because
            // btInf treats nonzero as on, it also keeps an axis out of infinite runs.
            this._cboxSteps[i].AddOption(new OzGPC_Option("0", "0", false));
            this.fillStepsComboBox(this._cboxSteps[i]);
            return this._cboxSteps[i];
        }

        /// <summary>
        /// Creates a text box control for the specified index.
        /// </summary>
        /// <param name="i">The index of the text box control.</param>
        /// <returns>An instance of the <see cref="OzGPC"/> class.</returns>
        private OzGPC createTextBox(int i)
        {
            // The empty default text fails to parse in btGo, which then falls back to the combo
            // value.
            this._eboxSteps.Add(new OzGPC_TextBox("stepsexact", "", ""));
            this._eboxSteps[i].CSS.Box.Width = OzSize.WIDTH_60PX;
            this._eboxSteps[i].CSSUpdate();
            return this._eboxSteps[i];
        }

        /// <summary>
        /// Creates the motor step fields control panel.
        /// </summary>
        /// <returns>A list of GPC objects representing the motor step fields.</returns>
        private OzGPC createMotorStepFields()
        {
            var controlPanel = new OzGPC_List() { ItemDistance = OzSize.PADDING_20PX };
            controlPanel.CSSUpdate();

            var directionLabel = new OzGPC_Label("direction:", OzSize.PADDING_20PX);
            var enableLabel = new OzGPC_Label("enable:", OzSize.PADDING_20PX);

            var lbAxisList = new List<OzGPC_Label>();
            lbAxisList.Add(new OzGPC_Label("X steps:"));
            lbAxisList.Add(new OzGPC_Label("Y steps:"));
            lbAxisList.Add(new OzGPC_Label("Z steps:"));
            lbAxisList.Add(new OzGPC_Label("A steps:"));
            lbAxisList.Add(new OzGPC_Label("B steps:"));
            lbAxisList.Add(new OzGPC_Label("C steps:"));

            List<OzGPC_List> ListMotors = new List<OzGPC_List>();

            // The lists are rebuilt on every build, so a second GetTestGPC replaces the controls
            // the handlers read. The handlers index 0 to 5, so lbAxisList must keep six entries in
            // X, Y, Z, A, B, C order.
            _cboxSteps = new List<OzGPC_ComboBox>();
            _eboxSteps = new List<OzGPC_TextBox>();
            _cboxDirection = new List<OzGPC_ComboBox>();
            _checkEnable = new List<OzGPC_CheckBox>();

            for (int i = 0; i < lbAxisList.Count; i++)
            {
                // All labels are bold
                lbAxisList[i].CSS.Text.FontWeight = OzFontWeight.Bold;
                lbAxisList[i].CSS.Text.FontSize = OzSize.FONT_20PX;
                lbAxisList[i].CSSUpdate();

                // The checkbox index matches the axis index, because SendEnable_OnClick reads
                // entries 0 to 5 as x to c.
                _checkEnable.Add(new OzGPC_CheckBox());

                ListMotors.Add(new OzGPC_List()
                {
                    Orientation = OzListItemType.Horizontal,
                    ItemDistance = OzSize.PADDING_20PX
                });
                ListMotors[i].Add(lbAxisList[i], OzSize.WIDTH_80PX); // x steps:
                ListMotors[i].Add(this.createCheckBox(i)); // #
                ListMotors[i].Add(this.createTextBox(i)); // #exact
                ListMotors[i].Add(directionLabel, OzSize.WIDTH_70PX); // direction:
                ListMotors[i].Add(this.createDirection(i)); // (-, +)
                ListMotors[i].Add(enableLabel); // enable:
                ListMotors[i].Add(_checkEnable[i]); // enable checkbox

                controlPanel.Add(ListMotors[i]);
            }

            _btnSendEnable = new OzGPC_Button("OK");
            _btnSendEnable.JS.OnClick += SendEnable_OnClick;
            var wrapSendEnableRow = new OzGPC_List() 
            { 
                Orientation = OzListItemType.Horizontal
            };
            wrapSendEnableRow.Add(new OzGPC_Label("Send enable:", OzSize.PADDING_20PX));
            wrapSendEnableRow.Add(_btnSendEnable);
            OzGPC sendEnableRow = controlPanel.Add(wrapSendEnableRow);
            sendEnableRow.CSS.Box.Width = OzSize.WIDTH_100PCT;
            sendEnableRow.CSS.Box.Display = BoxDisplay.Flex;
            sendEnableRow.CSS.Box.JustifyContent = BoxJustifyContent.Center;
            sendEnableRow.CSSUpdate();

            return controlPanel;
        }

        /// <summary>
        /// Handles the click event of the SendEnable button.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event data.</param>
        private void SendEnable_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            var values = new Dictionary<string, int>();
            // The lowercase keys match the wire form "c=enable&x=1..." and the keys
            // MotorEnabledStatus.SetByParam accepts. Per the help text, 1 enables a motor and 0
            // disables it.
            values.Add("x", OzCommonStrings.BoolToInt(_checkEnable[0].Checked));
            values.Add("y", OzCommonStrings.BoolToInt(_checkEnable[1].Checked));
            values.Add("z", OzCommonStrings.BoolToInt(_checkEnable[2].Checked));
            values.Add("a", OzCommonStrings.BoolToInt(_checkEnable[3].Checked));
            values.Add("b", OzCommonStrings.BoolToInt(_checkEnable[4].Checked));
            values.Add("c", OzCommonStrings.BoolToInt(_checkEnable[5].Checked));
            this.MotorController.SendEnable(values);
        }

        /// <summary>
        /// Creates a control panel with control buttons for a stepper motor.
        /// </summary>
        /// <returns>The control panel object.</returns>
        private OzGPC createControlButtons()
        {
            var controlPanel = new OzGPC_List() 
            { 
                Orientation = OzListItemType.Horizontal 
            };

            // Auto disable option
            this._easSwitch = new OzGPC_SwitchButton();
            // This switch is read only by btGo. Step to infinity uses _desiredEnableState instead.
            var lbEasSwitch = new OzGPC_Label("Enable after steps: ");
            lbEasSwitch.CSS.Box.Width = OzSize.WIDTH_160PX;
            lbEasSwitch.CSSUpdate();
            controlPanel.Add(lbEasSwitch);
            controlPanel.Add(this._easSwitch);


            // Control buttons
            var wrapButtons = new OzGPC_List() 
            { 
                Orientation = OzListItemType.Horizontal, ItemDistance = OzSize.PADDING_20PX 
            };

            this._btGo = new OzGPC_Button("Go");
            this._btGo.JS.OnClick += this.btGo_OnClick;
            wrapButtons.Add(this._btGo);

            this._btStop = new OzGPC_Button("Stop");
            this._btStop.JS.OnClick += this.btStop_OnClick;
            wrapButtons.Add(this._btStop);

            this._btStopForce = new OzGPC_Button("Force stop");
            this._btStopForce.JS.OnClick += this._btStopForce_OnClick;
            wrapButtons.Add(this._btStopForce);

            this._btInf = new OzGPC_Button("Step to infinity");
            this._btInf.JS.OnClick += this.btInf_OnClick;
            this._btInf.CSS.Box.Width = OzSize.WIDTH_120PX;
            this._btInf.CSSUpdate();
            wrapButtons.Add(this._btInf);

            var ctrl = new OzGPC_List();
            ctrl.Add(controlPanel);
            ctrl.Add(wrapButtons);
            return ctrl;
        }

        /// <summary>
        /// Creates a tab page control with motor step fields, speed settings, and control buttons.
        /// </summary>
        /// <returns>A <see cref="OzGPC_TabItem"/> representing the tab page control.</returns>
        private OzGPC_TabItem createTabPageControl()
        {
            var sub1 = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical
            };
            sub1.Add(this.createMotorStepFields());
            sub1.Add(this.createSpeed());
            sub1.Add(this.createControlButtons());

            var page = new OzGPC_TabItem(new OzGPC_Label("Control"), sub1);
            return page;
        }

        /// <summary>
        /// Creates a tab page for configuring end stop settings.
        /// </summary>
        /// <returns>A tab page for configuring end stop settings.</returns>
        private OzGPC_TabItem createTabPageEndStop()
        {
            // Axis
            var lbAxis = new OzGPC_Label("Axis");
            OzGPCEx_ToolTip.AddToolTip(lbAxis, new OzGPC_Label("Selects the axis of the endstop."));
            lbAxis.CSS.Box.Width = OzSize.WIDTH_30PX;
            lbAxis.CSSUpdate();
            // The item texts are parsed back with Enum.Parse, so they must stay Axs.Name member
            // names.
            _cbAxes = new OzGPC_ComboBox("axes", items: new List<string>() { "X", "Y", "Z", "A", "B", "C" });
            this._cbAxes.Value = "X";
            var wrapAxis = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = OzSize.PADDING_15PX };
            wrapAxis.AddItems(lbAxis, this._cbAxes);

            // End
            var lbEnd = new OzGPC_Label("End");
            OzGPCEx_ToolTip.AddToolTip(lbEnd, new OzGPC_Label("The type of the endstop is 'max' if the motor needs" +
                                  "to turn in the positive direction to reach the endstop" +
                                  "otherwise it's 'min'."));
            lbEnd.CSS.Box.Width = OzSize.WIDTH_30PX;
            // Parsed with Enum.Parse into XLimit.Name, so the item texts must match member names
            // exactly.
            this._cbEnd = new OzGPC_ComboBox("end", items: new List<string>() { "Min", "Max" });
            this._cbEnd.Value = "Min";
            lbEnd.CSSUpdate();
            var wrapEnd = new OzGPC_List() 
            { 
                Orientation = OzListItemType.Horizontal, ItemDistance = OzSize.PADDING_15PX 
            };
            wrapEnd.AddItems(lbEnd, this._cbEnd);
            
            // State
            var lbState = new OzGPC_Label("State");
            OzGPCEx_ToolTip.AddToolTip(lbState, new OzGPC_Label("0: Disables the endstop." + "<br /><br />"
                                     + "1: Enables the endstop. In this state the motor "
                                     + "stops at every endstop and the microcontroller "
                                     + "sends out a 'go_resp'." + "<br /><br />"
                                     + "2: Switch to report only mode. This doesn't stop the motor, "
                                     + "but it sends an 'endstophit' event on both entering and leaving the endstop."));
            lbState.CSS.Box.Width = OzSize.WIDTH_30PX;
            // These strings must match the case labels in SendEndStop_OnClick exactly. The default
            // "Disable" maps to NotMonitored.
            this._cbState = new OzGPC_ComboBox("state", items: new List<string>() { "Disable", "Enable", "Report Only" });
            this._cbState.Value = "Disable";
            lbState.CSSUpdate();
            var wrapState = new OzGPC_List() 
            { 
                Orientation = OzListItemType.Horizontal, 
                ItemDistance = OzSize.PADDING_15PX
            };
            wrapState.AddItems(lbState, this._cbState);

            // Apply
            this._btnSendEndStop = new OzGPC_Button("Send");
            this._btnSendEndStop.JS.OnClick += this.SendEndStop_OnClick;

            var controlPanel = new OzGPC_List() 
            { 
                Orientation = OzListItemType.Vertical, ItemDistance = OzSize.PADDING_15PX 
            };
            controlPanel.Add(wrapAxis);
            controlPanel.Add(wrapEnd);
            controlPanel.Add(wrapState);
            controlPanel.Add(_btnSendEndStop);

            var page = new OzGPC_TabItem(new OzGPC_Label("EndStop"), controlPanel);
            return page;
        }
        
        /// <summary>
        /// Fills the ComboBox with speed values.
        /// </summary>
        /// <param name="cb">The ComboBox to fill with speed values.</param>
        private void fillSpeedComboBox(OzGPC_ComboBox cb)
        {
            var items = new List<int>();
            items.Add(30000);
            items.Add(25000);
            items.Add(20000);
            items.Add(18000);
            items.Add(15000);
            items.Add(12000);
            items.Add(10000);
            items.Add(9000);
            items.Add(8000);
            items.Add(7000);
            items.Add(6000);
            items.Add(5000);
            items.Add(4000);
            items.Add(3000);
            items.Add(2500);
            items.Add(2000);
            items.Add(1750);
            items.Add(1500);
            items.Add(1250);
            items.Add(1000);
            items.Add(800);
            items.Add(600);
            items.Add(500);
            items.Add(400);
            items.Add(300);
            items.Add(200);
            items.Add(100);
            items.Add(50);
            items.Add(20);
            items.Add(10);

            // Value is set before any option exists. SelectedIndex, set after the loop, is the
            // last selection made in this method.
            cb.Value = "5000";
            foreach (var item in items)
            {
                string itemStr = item.ToString();
                cb.AddOption(new OzGPC_Option(itemStr, itemStr, false));
            }

            // Index 12 of the list above is 4000. Adding or removing entries before it changes
            // which speed is preselected.
            cb.SelectedIndex = 12;
        }

        /// <summary>
        /// Fills the ComboBox with step options.
        /// </summary>
        /// <param name="cb">The ComboBox to fill with step options.</param>
        private void fillStepsComboBox(OzGPC_ComboBox cb)
        {
            List<int> items = new List<int>()
            {
                1, 10, 100, 250, 500, 1000, 2000, 2500,
                3000, 4000, 5000, 6000, 10000, 20000, 30000, 65000, 200000
            };


            foreach (var item in items)
            {
                cb.AddOption(new OzGPC_Option(item.ToString(), item.ToString(), false));
            }
            // "infinite" is not an integer, so both Go and Step to infinity return early without
            // sending while it is selected on any axis.
            cb.AddOption(new OzGPC_Option("infinite", "infinite", false));

            // Index 0 is the "0" option only when createCheckBox has added it before this call.
            cb.SelectedIndex = 0;
            cb.CSS.Text.TextAlign = TextAlign.Right;
            cb.CSSUpdate();
        }

        /// <summary>
        /// Disposes the OzGPC_OzStepperMotorMultiController object.
        /// </summary>
        public override void Dispose()
        {
            // This unlocked check lets repeat calls skip the lock. The re-check inside the lock
            // lets only one thread run the teardown.
            if (this.IsDisposed) return;
            lock (SYNC)
            {
                if (this.IsDisposed) return;

                // Only the buttons' click handlers are detached here. Each field is nulled so that
                // a later pass skips it.
                if (this._btnSendEnable != null)
                {
                    this._btnSendEnable.JS.OnClick -= this.SendEnable_OnClick;
                    this._btnSendEnable.Dispose();
                    this._btnSendEnable = null;
                }
                if (this._btGo != null)
                {
                    this._btGo.JS.OnClick -= this.btGo_OnClick;
                    this._btGo.Dispose();
                    this._btGo = null;
                }
                if (this._btStop != null)
                {
                    this._btStop.JS.OnClick -= this.btStop_OnClick;
                    this._btStop.Dispose();
                    this._btStop = null;
                }
                if (this._btStopForce != null)
                {
                    this._btStopForce.JS.OnClick -= this._btStopForce_OnClick;
                    this._btStopForce.Dispose();
                    this._btStopForce = null;
                }
                if (this._btInf != null)
                {
                    this._btInf.JS.OnClick -= this.btInf_OnClick;
                    this._btInf.Dispose();
                    this._btInf = null;
                }
                if (this._btnSendEndStop != null)
                {
                    this._btnSendEndStop.JS.OnClick -= this.SendEndStop_OnClick;
                    this._btnSendEndStop.Dispose();
                    this._btnSendEndStop = null;
                }
                // base.Dispose runs inside the lock and only after all handlers are detached, so
                // no click can arrive at a half-torn-down panel from this class.
                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Represents the help of the stepper motor multi controller on the Arduino Mega 2560 board.
    /// </summary>
    public class OzStepperMotorMultiController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        /// <summary>
        /// Gets the file name for the Arduino sketch.
        /// </summary>
        /// <returns>The file name for the Arduino sketch.</returns>
        public override string[] Ino() { return new string[] { 
            "OzMotorMultiTest.ino" }; }

        /// <summary>
        /// Gets the wiring diagram for the Stepper Motor Mega.
        /// </summary>
        /// <returns>The wiring diagram for the Stepper Motor Mega.</returns>
        public override string[] Wiring() { return new string[] { 
            "Stepper_Motor_Mega.png" }; }

        /// <summary>
        /// Gets the required libraries for the OzStepperMotorMultiController class.
        /// </summary>
        /// <returns>An array of strings representing the required libraries.</returns>
        public override string[] Libs()
        {
            return new string[] {
                "OzIDManager.h", "OzMotorMultiController.h"};
        }

        /// <summary>
        /// Gets the required parts for the OzStepperMotorMultiController.
        /// </summary>
        /// <returns>An array of strings representing the parts.</returns>
        public override string[] Parts()
        {
            return new string[]
            {
                "Arduino Mega 2560",       // 1
                "RAMPS panel",             // 2
                "Stepper motor(s)",         // 3
                "Stepper Motor Driver(s)", // 4
                "Micro Switch(es)",          // 5
                "Resistor 1kΩ",            // 6
                "Power Supply"             // 7
            };
        }
    }

    /// <summary>
    /// Represents the help of the stepper motor multi controller on the laser cutter board.
    /// </summary>
    public class OzStepperMotorMultiController_Help_LaserCutter : OzGPC_DeviceSerial_HelpOf_LaserCutter
    {
        /// <summary>
        /// Gets the file name for the Arduino sketch.
        /// </summary>
        /// <returns>The file name for the Arduino sketch.</returns>
        public override string[] Ino() { return new string[] { 
            "OzLaserCutterTester.ino" }; }

        /// <summary>
        /// Gets the wiring diagram for the Stepper Motor Module.
        /// </summary>
        /// <returns>The wiring diagram for the Stepper Motor Module.</returns>
        public override string[] Wiring() { return new string[] { 
            "" }; }

        /// <summary>
        /// Gets the required libraries for the OzStepperMotorMultiController class.
        /// </summary>
        /// <returns>An array of strings representing the required libraries.</returns>
        public override string[] Libs()
        {
            return new string[] {
                "OzIDManager.h", "OzMotorMultiController.h", "OzSwitchController.h"};
        }

        /// <summary>
        /// Gets the required parts for the OzStepperMotorMultiController.
        /// </summary>
        /// <returns>An array of strings representing the parts.</returns>
        public override string[] Parts()
        {
            return new string[]
            {
                "Stepper Motors (2)",       // 1
                "Stepper Motor Drivers (2)",// 2
                "Micro Switches (2)",       // 3
                "Power Supply (1)",         // 4
                "Laser Cutter Controller Board (1)"   // 5
            };
        }
    }

    /// <summary>
    /// Represents the help of the stepper motor multi controller on the matrix board.
    /// </summary>
    public class OzStepperMotorMultiController_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        /// <summary>
        /// Gets the file name for the Arduino sketch.
        /// </summary>
        /// <returns>The file name for the Arduino sketch.</returns>
        public override string[] Ino() { return new string[] { 
            "OzMotorMultiTest.ino" }; }

        /// <summary>
        /// Gets the wiring diagram for the Stepper Motor Matrix.
        /// </summary>
        /// <returns>The wiring diagram for the Stepper Motor Matrix.</returns>
        public override string[] Wiring() { return new string[] { 
            "Stepper_Motor_Matrix.png" }; }

        /// <summary>
        /// Gets the required libraries for the OzStepperMotorMultiController.
        /// </summary>
        /// <returns>The required libraries for the OzStepperMotorMultiController.</returns>
        public override string[] Libs()
        {
            return new string[] { 
                "OzIDManager.h", "OzMotorMultiController.h" };
        }

        /// <summary>
        /// Gets the required parts for the device.
        /// </summary>
        /// <returns>The required parts for the device.</returns>
        public override string[] Parts()
        {
            return new string[] 
            {
                "Ozeki Stepper Motor Controller Module",  // 1
                "Stepper Motors (4)",       // 2
                "Stepper Motor Drivers (4)",// 3
                "Micro Switches (5)",       // 4
                "Power Supply (1)"          // 5
            };
        }
    }

    /// <summary>
    /// Represents a help class for OzGPC_OzStepperMotorMultiController.
    /// </summary>
    public class OzStepperMotorMultiController_Help : OzGPC_DeviceSerial_Help
    {
        /// <summary>
        /// Gets the list of boards for the OzGPC_DeviceSerial_HelpOfBoard.
        /// </summary>
        /// <returns>A list of boards for the OzGPC_DeviceSerial_HelpOfBoard.</returns>
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard> {
                new OzStepperMotorMultiController_Help_ArduinoMega2560(),
                new OzStepperMotorMultiController_Help_OzekiMatrix(),
                new OzStepperMotorMultiController_Help_LaserCutter()
            };
        }

        /// <summary>
        /// Returns a dictionary of example messages from the device.
        /// </summary>
        /// <returns>A dictionary containing example messages from the device.</returns>
        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            // Keys are sample wire messages and values are their explanations. They are only
            // displayed, and nothing in this class parses them.
            return new Dictionary<string, string> {
                { "c=gocomplete&x=10&y=10&z=10&a=50&b=50&c=50&spd=100&eas=1", "x, y, a, b, c motors " +
                "have been moved by the provided number of steps with the given speed and " +
                "the motorstates have been set to enabled."},
                { "c=endstophit&axis=y&end=max&button=1&step=8764", "Example endstop reached message. " +
                "The max endstop has been reached on y axis and y motor completed 8764 steps." +
                ""}
            };
        }

        /// <summary>
        /// Returns a dictionary of example messages to the device.
        /// </summary>
        /// <returns>A dictionary containing example messages to the device.</returns>
        protected override Dictionary<string, string> exampleMessagesToDevice()
        {
            // The "c=enable" sample uses the same x to c keys and 1/0 values that
            // SendEnable_OnClick sends.
            return new Dictionary<string, string> 
            {
                { "c=go&x=10&y=-100&b=30&spd=4000&eas=0", "Moves the given motors by the given number of steps and disables motors after steps."},
                { "c=goinf&x=1&y=1&z=1&a=1&b=1&c=1&spd=100&eas=1", 
                "Moves the required motors until a stop command arrives. Finally it enables the motors."},
                { "c=enable&x=1&y=1&z=1&a=1&b=0&c=1", "Enables motors with 1 and disables them with 0."},
                { "c=stop", "Stops all motors."},
                { "c=watchendstop&axis=y&end=min&state=0",
                      "Example command. " +
                      "Disables minimum endstop on y axis." + 
                      "<br/><br/>Accepted &#34;state&#34; values:<br/>\r\n" +
                      "                      0: Disables the chosen endstop.<br/>\r\n" +
                      "                      1: Enables endstop. In this state the motor stops at every endstop and the microcontroller sends out a &#34;go_resp&#34;.<br/>\r\n" +
                      "                      2: Switch to report only mode. This doesn't stop the motor, but it sends an &#34;endstophit&#34; event on both entering and leaving the endstop.<br/>"
                }
            }; }
    }

    /// <summary>
    /// Represents an axis of the motor.
    /// </summary>
    [Serializable()]
    [DataContract(Name = "Motor", Namespace = "Ozeki")]
    public class Motor
    {
        /// <summary>
        /// Gets or sets the axis of the motor.
        /// </summary>
        /// <value>
        /// The axis of the motor.
        /// </value>
        [DataMember]
        public Axs.Name Axis { get; set; }

        /// <summary>
        /// Gets or sets the EndStopMin property. This property represents the minimum endstop value for the motor.
        /// </summary>
        /// <value>The minimum endstop value for the motor.</value>
        public OzEndStop EndStopMin { get; set; }
        /// <summary>
        /// Gets or sets the endstop for the maximum position of the motor.
        /// </summary>
        /// <value>
        /// The endstop for the maximum position of the motor.
        /// </value>
        public OzEndStop EndStopMax { get; set; }
    }

    /// <summary>
    /// Represents the enabled status of a motor.
    /// </summary>
    public class MotorEnabledStatus
    {
        /// <summary>
        /// The enabled status of the X motor.
        /// </summary>
        public int x = 1;
        /// <summary>
        /// This variable stores the value of y.
        /// </summary>
        public int y = 1;
        /// <summary>
        /// Represents the value of the variable z.
        /// </summary>
        public int z = 1;
        /// <summary>
        /// This variable stores the value of 'a'.
        /// </summary>
        public int a = 1;
        /// <summary>
        /// Represents the value of the 'b' motor in the motor enabled status.
        /// </summary>
        public int b = 1;
        /// <summary>
        /// Represents the value of the 'c' motor in the MotorEnabledStatus class.
        /// </summary>
        public int c = 1;

        /// <summary>
        /// Sets the value of a specific enabled state parameter.
        /// </summary>
        /// <param name="param">The parameter to set. Valid values are "x", "y", "z", "a", "b", and "c".</param>
        /// <param name="val">The value to set. Valid values are 0 and 1.</param>
        public void SetByParam(string param, int val)
        {
            // Keys are case-sensitive, and unknown keys are ignored without error. val is stored
            // without a range check, and every axis keeps its default of 1 until set here.
            switch (param)
            {
                case "x":
                    this.x = val; break;
                case "y":
                    this.y = val; break;
                case "z":
                    this.z = val; break;
                case "a":
                    this.a = val; break;
                case "b":
                    this.b = val; break;
                case "c":
                    this.c = val; break;
                default:
                    break;
            }
        }


    }
}
