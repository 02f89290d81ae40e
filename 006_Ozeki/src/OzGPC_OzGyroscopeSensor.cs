/*
 * Builds a browser control page for a gyroscope sensor device and links it to an OzGyroscopeSensor
 * instance in both directions. GetTestGPC creates the controls into one vertical list: a
 * calibration row, a row of three enum combo boxes, a details button, and tables for angles,
 * acceleration, temperature and rotation. Button clicks call AutoConfigure, Set or GetInfo on the
 * controller. The controller's OnAutoConf and OnInfoReceived events write the results back into
 * the controls and refresh them. Dispose unsubscribes from the controller first, then disposes and
 * clears the controls.
 */
namespace Ozeki
{
    /// <summary>
    /// This object is used to display the screen of the device in a web browser.
    /// </summary>
    public class OzGPC_OzGyroscopeSensor : OzGPC_Device
    {
        /// <summary>
        /// Shared by the click handlers, which send requests to it, and by the event handlers,
        /// which receive its replies; the same instance is also passed to the base constructor.
        /// </summary>
        private OzGyroscopeSensor _gyroscopeController;


        /// <summary>
        /// Numeric angle labels shown under the compasses, one per axis; they start as "0" and are
        /// overwritten by OnInfoReceived.
        /// </summary>
        OzGPC_Label _bolintas_roll_x;
        OzGPC_Label _emeles_pitch_y;
        OzGPC_Label _legyezes_yaw_z;
        /// <summary>
        /// Compass dials in the same X, Y, Z column order as the angle labels; OnInfoReceived sets
        /// their Angle from the same values it writes into those labels.
        /// </summary>
        OzGPC_Compass _controllerX;
        OzGPC_Compass _controllerY;
        OzGPC_Compass _controllerZ;

        /// <summary>
        /// Root of the page: each section is appended to it in the order GetTestGPC calls the
        /// builders, and it is the object GetTestGPC returns.
        /// </summary>
        OzGPC_List _mainList;

        // Calibration
        OzGPC_NumberPickerInt _nbSampleSize;

        // Set
        OzGPC_ComboBox_Enum<GyroAccelRange> _comboAccelRange;
        OzGPC_ComboBox_Enum<GyroRange> _comboGyroRange;
        OzGPC_ComboBox_Enum<GyroClockSource> _comboClock;

        // Acceleration
        OzGPC_Label _labelAccelX;
        OzGPC_Label _labelAccelY;
        OzGPC_Label _labelAccelZ;

        // Temperature
        OzGPC_Label _labelTemp;

        // Angular Velocity
        OzGPC_Label _labelRotationX;
        OzGPC_Label _labelRotationY;
        OzGPC_Label _labelRotationZ;

        /// <summary>
        /// _btAutoConf and _btSet are disabled while a calibration runs and enabled again when
        /// OnAutoConf fires; _btGetInfo is never disabled by this class.
        /// </summary>
        OzGPC_Button _btGetInfo;
        OzGPC_Button _btAutoConf;
        OzGPC_Button _btSet;

        /// <summary>
        /// Created by loading() but not added to the page directly; it appears only while it is the
        /// Content of _loadDiv during calibration.
        /// </summary>
        OzGPC_Image _loading;
        /// <summary>
        /// Placeholder at the end of the calibration row whose Content switches between the loading
        /// image and null.
        /// </summary>
        OzGPC_Container _loadDiv;


        /// <summary>
        /// The OzGPC_OzGyroscopeSensor constructor enables the socket link and
        /// subscribes to the events of the gyroscope controller.
        /// </summary>
        /// <param name="gyroscopeControllerInstance">An instance of Ozeki.OzGyroscopeSensor. The new OzGPC_OzGyroscopeSensor object is created based on the properties of this Ozeki.OzGyroscopeSensor.</param>
        public OzGPC_OzGyroscopeSensor(OzGyroscopeSensor gyroscopeControllerInstance)
            : base(gyroscopeControllerInstance)
        {
            this.SocketLinkEnabled = true;
            _gyroscopeController = gyroscopeControllerInstance;

            // Both handlers write to controls created in GetTestGPC, so events that arrive before
            // the page has been built are ignored.
            _gyroscopeController.OnAutoConf += _gyroscopeController_OnAutoConf;
            _gyroscopeController.OnInfoReceived += _gyroscopeController_OnInfoReceived;
        }

        /// <summary>
        /// Appends a title, the instruction text and an empty label, then a horizontal row holding
        /// the sample size picker, the Ok button and the loading placeholder.
        /// </summary>
        private void setCalibration()
        {
            _mainList.Add_Title("Calibration", "auto", "auto");
            _mainList.Add_Label("Lay your MPU6050 on a horizontal surface. Please do not touch it. This can take a minute.","auto","auto");
            _mainList.Add_Label("", "auto", "auto");

            // The picker is built with the values 1000, 1 and 5000; its Value is later cast to
            // uint and passed to AutoConfigure.
            _nbSampleSize = new OzGPC_NumberPickerInt("samplesize", 1000, 1, 5000);

            _btAutoConf = new OzGPC_Button("Ok");
            _btAutoConf.JS.OnClick += BtAutoConf_OnClick;
            _loadDiv = new OzGPC_Container();
            _loadDiv.Class = "";

            // Horizontal row with vertically centred items; CSSUpdate follows each CSS change, as
            // with every styled control in this class.
            OzGPC_List _subMainList = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
            _subMainList.CSS.Box.AlignItems = BoxAlignItems.center;
            _subMainList.CSSUpdate();
            _subMainList.Add_Label("Sample size:", "auto", "auto");
            _subMainList.Add(_nbSampleSize);
            _subMainList.Add(_btAutoConf);
            _subMainList.Add(_loadDiv);
            _mainList.Add(_subMainList);
        }

        /// <summary>
        /// Builds the settings row: a labelled combo box for each of GyroAccelRange, GyroRange and
        /// GyroClockSource, followed by an Ok button whose click sends all three current
        /// selections.
        /// </summary>
        private void setGyroscope()
        {
            _mainList.Add_Title("Set properties of gyroscope", "auto", "auto");

            OzGPC_List _subMainList = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
            _subMainList.CSS.Box.AlignItems = BoxAlignItems.center;
            _subMainList.CSSUpdate();

            _subMainList.Add_Label("Acceleration range:", "auto", "auto");
            _comboAccelRange = new OzGPC_ComboBox_Enum<GyroAccelRange>();
            _subMainList.Add(_comboAccelRange);

            _subMainList.Add_Label("Gyroscope speed range:", "auto", "auto");
            _comboGyroRange = new OzGPC_ComboBox_Enum<GyroRange>();
            _subMainList.Add(_comboGyroRange);

            _subMainList.Add_Label("Clock source:", "auto", "auto");
            _comboClock = new OzGPC_ComboBox_Enum<GyroClockSource>();
            _subMainList.Add(_comboClock);

            _btSet = new OzGPC_Button("Ok");
            _btSet.JS.OnClick += BtSet_OnClick;
            
            _subMainList.Add(_btSet);
            _mainList.Add(_subMainList);
        }

        /// <summary>
        /// Adds a single button; its click only asks the controller for data, and the values reach
        /// the page later through OnInfoReceived.
        /// </summary>
        private void getGyroscope()
        {
            _btGetInfo = new OzGPC_Button("Get gyroscope details");
            _btGetInfo.JS.OnClick += GetInfo_OnClick;
            _mainList.Add(_btGetInfo);
        }

        /// <summary>
        /// Prepares the 20 by 20 pixel loading image used by BtAutoConf_OnClick.
        /// </summary>
        private void loading()
        {
            _loading = new OzGPC_Image("loading.gif", "loading");
            _loading.CSS.Box.Width = "20px";
            _loading.CSS.Box.Height = "20px";
            _loading.CSSUpdate();
        }

        /// <summary>
        /// Every control field is assigned only here, so the handlers have nothing to write to
        /// until this has run; calling it again replaces _mainList and all those fields with new
        /// controls.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            _mainList = new OzGPC_List() { ItemDistance = "10px" };

            // Calibration
            setCalibration();

            // Set
            setGyroscope();

            // Get
            getGyroscope();

            // loading gif
            loading();

            // Runs last, so _labelRotationZ is the final label created; OnInfoReceived checks only
            // that field to know that all the info labels exist.
            CreateInfoGui();

            return _mainList;
        }

        private void GetInfo_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _gyroscopeController.GetInfo();
        }

        /// <summary>
        /// Makes one centred angle label with the initial text "0".
        /// </summary>
        private OzGPC_Label axes()
        {
            OzGPC_Label _labelAngle = new OzGPC_Label("0");
            _labelAngle.CSS.Text.TextAlign = TextAlign.center;
            _labelAngle.CSSUpdate();
            return _labelAngle;
        }

        /// <summary>
        /// Adds a centred header cell of 120px width to the current row of the table.
        /// </summary>
        private void axesLabel(OzGPC_Table t, string label)
        {
            OzGPC title = t.AddItem_Label(label, "120px", "auto");
            title.CSS.Text.TextAlign = TextAlign.center;
            title.CSSUpdate();
        }

        /// <summary>
        /// Adds the X, Y and Z compasses, each 120px, as one row, then closes the row.
        /// </summary>
        private void addCompass(OzGPC_Table t)
        {
            _controllerX = new OzGPC_Compass("120px");
            t.AddItem(_controllerX, "120px", "auto");
            _controllerY = new OzGPC_Compass("120px");
            t.AddItem(_controllerY, "120px", "auto");
            _controllerZ = new OzGPC_Compass("120px");
            t.AddItem(_controllerZ, "120px", "auto");
            t.AddRow();
        }

        /// <summary>
        /// Builds a three-row table of axis headers, compasses and numeric labels, so column one is
        /// roll X, column two pitch Y and column three yaw Z in every row.
        /// </summary>
        private void anglesTabel()
        {
            _mainList.Add_Title("Angles (°)", "auto", "auto");
            _bolintas_roll_x = axes();
            _emeles_pitch_y = axes();
            _legyezes_yaw_z = axes();
            OzGPC_Table t1 = new OzGPC_Table();
            string width = "120px";
            axesLabel(t1, "Roll (X)");
            axesLabel(t1, "Pitch (Y)");
            axesLabel(t1, "Yaw (Z)");
            t1.AddRow();
            addCompass(t1);
            t1.AddItem(_bolintas_roll_x, width, "auto");
            t1.AddItem(_emeles_pitch_y, width, "auto");
            t1.AddItem(_legyezes_yaw_z, width, "auto");
            t1.AddRow();
            _mainList.Add(t1);
        }

        /// <summary>
        /// Two-column table of name and value; the value labels start empty and are filled by
        /// OnInfoReceived. The temperature row belongs to this table.
        /// </summary>
        private void accelerationTable()
        {
            _mainList.Add_Title("Acceleration (m/s²)", "auto", "auto");
            OzGPC_Table t2 = new OzGPC_Table();
            t2.AddItem_Label("X:", "auto", "auto");
            _labelAccelX = t2.AddItem_Label("", "auto", "auto");
            t2.AddRow();
            t2.AddItem_Label("Y:", "auto", "auto");
            _labelAccelY = t2.AddItem_Label("", "auto", "auto");
            t2.AddRow();
            t2.AddItem_Label("Z:", "auto", "auto");
            _labelAccelZ = t2.AddItem_Label("", "auto", "auto");
            t2.AddRow();
            t2.AddItem_Label("Temperature:", "auto", "auto");
            _labelTemp = t2.AddItem_Label("", "auto", "auto");
            _mainList.Add(t2);
        }

        /// <summary>
        /// Same layout as the acceleration table, holding the three angular velocity values.
        /// </summary>
        private void rotationTable()
        {
            _mainList.Add_Title("Rotation (degrees/s)", "auto", "auto");
            OzGPC_Table t3 = new OzGPC_Table();
            t3.AddItem_Label("X:", "auto", "auto");
            _labelRotationX = t3.AddItem_Label("", "auto", "auto");
            t3.AddRow();
            t3.AddItem_Label("Y:", "auto", "auto");
            _labelRotationY = t3.AddItem_Label("", "auto", "auto");
            t3.AddRow();
            t3.AddItem_Label("Z:", "auto", "auto");
            _labelRotationZ = t3.AddItem_Label("", "auto", "auto");
            t3.AddRow();

            _mainList.Add(t3);
        }

        private void CreateInfoGui()
        {
            anglesTabel();
            accelerationTable();
            rotationTable();
        }

        /// <summary>
        /// Sends the current selection of each combo box in a single Set call; nothing checks
        /// whether the values differ from what the device already uses.
        /// </summary>
        private void BtSet_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _gyroscopeController.Set(_comboAccelRange.Value, _comboGyroRange.Value, _comboClock.Value);
        }

        /// <summary>
        /// Shows the loading image and disables both Ok buttons, refreshing each changed control,
        /// before calling AutoConfigure with the picker value cast to uint. Only OnAutoConf undoes
        /// this state, so the buttons stay disabled until that event arrives.
        /// </summary>
        private void BtAutoConf_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _loadDiv.Content = _loading;
            _btAutoConf.Enabled = false;
            _btSet.Enabled = false;
            _btAutoConf.Refresh();
            _btSet.Refresh();
            _loadDiv.Refresh();

            /**
             * Calibrating MPU6050.
             * The Acceleration and Gyro values are relative to the MPU6050
             * Starting values which must be removed
             * To do this, we assume the MPU6050 to be resting on a horizontal surface
             */
            _gyroscopeController.AutoConfigure((uint)_nbSampleSize.Value);
        }

        /// <summary>
        /// Reverses each change made by BtAutoConf_OnClick: it clears the placeholder, enables both
        /// buttons and refreshes them.
        /// </summary>
        private void _gyroscopeController_OnAutoConf(object sender, GyroAutoConfEventArgs e)
        {
            // GetTestGPC creates _btSet after _btAutoConf and _loadDiv, so a non-null _btSet means
            // all three exist. Dispose sets it back to null.
            if (_btSet == null)
                return;

            _loadDiv.Content = null;
            _btAutoConf.Enabled = true;
            _btSet.Enabled = true;
            _btAutoConf.Refresh();
            _btSet.Refresh();
            _loadDiv.Refresh();
        }

        /// <summary>
        /// Writes each event value to its label with ToString and refreshes it; the three angles
        /// also set the compass dials through OzRotation.Degrees. For example, an AngZ of -1240 is
        /// shown as the text of -1240 and passed unchanged to Degrees, since this code does no
        /// wrapping.
        /// </summary>
        private void _gyroscopeController_OnInfoReceived(object sender, GyroInfoEventArgs e)
        {
            // Dispose also sets _labelRotationZ to null, so events that arrive after disposal
            // return here too.
            if (_labelRotationZ == null)
                return;

            // Acc
            _labelAccelX.Text = e.AccX.ToString();
            _labelAccelY.Text = e.AccY.ToString();
            _labelAccelZ.Text = e.AccZ.ToString();
            _labelTemp.Text = e.Temp.ToString();

            _labelAccelX.Refresh();
            _labelAccelY.Refresh();
            _labelAccelZ.Refresh();
            _labelTemp.Refresh();

            // Rot
            _labelRotationX.Text = e.RotX.ToString();
            _labelRotationY.Text = e.RotY.ToString();
            _labelRotationZ.Text = e.RotZ.ToString();

            _labelRotationX.Refresh();
            _labelRotationY.Refresh();
            _labelRotationZ.Refresh();

            // Ang
            _bolintas_roll_x.Text = e.AngX.ToString();
            _controllerX.Angle = OzRotation.Degrees(e.AngX);
            _bolintas_roll_x.Refresh();

            _emeles_pitch_y.Text = e.AngY.ToString();
            _controllerY.Angle = OzRotation.Degrees(e.AngY);
            _emeles_pitch_y.Refresh();

            _legyezes_yaw_z.Text = e.AngZ.ToString();
            _controllerZ.Angle = OzRotation.Degrees(e.AngZ);
            _legyezes_yaw_z.Refresh();

        }

        /// <summary>
        /// IsDisposed is tested before taking the lock on SYNC and again inside it, so a caller
        /// that waited on the lock skips the cleanup once the object counts as disposed.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Unsubscribing comes first, so from then on no controller event runs a handler
                // against controls that are being disposed.
                if (_gyroscopeController != null)
                {
                    _gyroscopeController.OnAutoConf -= _gyroscopeController_OnAutoConf;
                    _gyroscopeController.OnInfoReceived -= _gyroscopeController_OnInfoReceived;
                }

                //
                // JS events
                //
                if (_btAutoConf != null)
                {
                    // Each button's click handler is detached before the button is disposed, and
                    // the field is cleared so the null checks in the handlers see it as gone.
                    _btAutoConf.JS.OnClick -= BtAutoConf_OnClick;
                    _btAutoConf.Dispose();
                    _btAutoConf = null;
                }
                if (_btSet != null)
                {
                    _btSet.JS.OnClick -= BtSet_OnClick;
                    _btSet.Dispose();
                    _btSet = null;
                }
                if (_btGetInfo != null)
                {
                    _btGetInfo.JS.OnClick -= GetInfo_OnClick;
                    _btGetInfo.Dispose();
                    _btGetInfo = null;
                }

                //
                // Labels
                //

                //Acc
                if (_labelAccelX != null)
                {
                    _labelAccelX.Dispose();
                    _labelAccelX = null;
                }
                if (_labelAccelY != null)
                {
                    _labelAccelY.Dispose();
                    _labelAccelY = null;
                }
                if (_labelAccelZ != null)
                {
                    _labelAccelZ.Dispose();
                    _labelAccelZ = null;
                }

                //Rot
                if (_labelRotationX != null)
                {
                    _labelRotationX.Dispose();
                    _labelRotationX = null;
                }
                if (_labelRotationY != null)
                {
                    _labelRotationY.Dispose();
                    _labelRotationY = null;
                }
                if (_labelRotationZ != null)
                {
                    _labelRotationZ.Dispose();
                    _labelRotationZ = null;
                }

                //Temp
                if (_labelTemp != null)
                {
                    _labelTemp.Dispose();
                    _labelTemp = null;
                }
                if (_loading != null){
                    _loading.Dispose();
                    _loading = null;
                }
                if(_loadDiv != null){
                    _loadDiv.Dispose();
                    _loadDiv = null;
                }

                //
                // Compass
                //
                if (_controllerX != null)
                {
                    _controllerX.Dispose();
                    _controllerX = null;
                }
                if (_controllerY != null)
                {
                    _controllerY.Dispose();
                    _controllerY = null;
                }
                if (_controllerZ != null)
                {
                    _controllerZ.Dispose();
                    _controllerZ = null;
                }

                //
                // Angles
                //
                if (_bolintas_roll_x != null)
                {
                    _bolintas_roll_x.Dispose();
                    _bolintas_roll_x = null;
                }
                if (_emeles_pitch_y != null)
                {
                    _emeles_pitch_y.Dispose();
                    _emeles_pitch_y = null;
                }
                if (_legyezes_yaw_z != null)
                {
                    _legyezes_yaw_z.Dispose();
                    _legyezes_yaw_z = null;
                }

                // Calibration
                if (_nbSampleSize != null)
                {
                    _nbSampleSize.Dispose();
                    _nbSampleSize = null;
                }

                // Gyro
                if (_comboAccelRange != null)
                {
                    _comboAccelRange.Dispose();
                    _comboAccelRange = null;
                }
                if (_comboGyroRange != null)
                {
                    _comboGyroRange.Dispose();
                    _comboGyroRange = null;
                }
                if (_comboClock != null)
                {
                    _comboClock.Dispose();
                    _comboClock = null;
                }

                // The root list is disposed only after the controls that were added to it.
                if (_mainList != null)
                {
                    _mainList.Dispose();
                    _mainList = null;
                }

                // Base cleanup runs last and still inside the lock.
                base.Dispose();
            }
        }
    }
}
