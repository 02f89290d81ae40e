/*
 * Builds a web panel that shows whether an RGB sensor is calibrated, with a dialog for taking
 * black and white reference readings. SetValue attaches the sensor, subscribes to its value and
 * calibration events and fills in the status row. The Calibrate button opens the dialog, and each
 * measure button calls Measure. Measure asks the sensor for a reading, records which color is
 * pending and disables both buttons. Sensor_OnValueChanged then takes the next RGB reading, stores
 * it on the sensor and re-enables the buttons. A calibration change event updates the status row
 * and hides the dialog, and Dispose detaches all handlers.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Color sensor calibration component
    /// </summary>
    public class OzGPC_RgbSensor_Calibrate : OzGPC_List, IInput, IName
    {
        /// <summary>
        /// Status text beside the icon. It starts empty and is set only by SetCalibratedState.
        /// </summary>
        private OzGPC_Label _calibratedLabel;
        /// <summary>
        /// 18px status icon whose source switches between a tick image and an X image.
        /// </summary>
        private OzGPC_Image _calibratedImage;
        /// <summary>
        /// Opens the calibration dialog. Its label changes to "Recalibrate" once the sensor reports
        /// it is calibrated.
        /// </summary>
        private OzGPC_Button _calibrateButton;
        private OzGPC_Button _measureBlack;
        private OzGPC_Button _measureWhite;

        /// <summary>
        /// Progress text inside the dialog for the measurement that is pending.
        /// </summary>
        private OzGPC_Label _measureInfo;
        private OzGPC_DialogWindow _calibrationWindow;
        /// <summary>
        /// Assigned only through SetValue. While it is null, the measure handlers ignore clicks.
        /// </summary>
        private OzRgbSensor _sensor;
        /// <summary>
        /// Cached copy of the sensor's IsCalibrated flag. Sensor_OnCalibrationChanged compares
        /// against it so the page is refreshed only when the flag actually changes.
        /// </summary>
        private bool _isCalibrated;

        /// <summary>
        /// Pending measurement tag, "black" or "white". When it is null or empty, no reading is
        /// expected and incoming values are ignored.
        /// </summary>
        private string _lastMeasured;

        /// <summary>
        /// Adds the calibration stylesheet to the inherited head elements, which supplies the
        /// styles for the RGBCalibration, RGBMeasureButton and RGBMeasureInfo classes used below.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_CSS("RGBCalibration.css"));
            return headElements;
        }

        /// <summary>
        /// Sensor calibration component constructor
        /// </summary>
        public OzGPC_RgbSensor_Calibrate()
        {
            Init();
        }

        private void calibrateButton()
        {
            _calibrateButton = new OzGPC_Button("Calibrate");
            _calibrateButton.Class = "OzGreenControlButton OzControlButton";
            // An automatic left margin pushes the button to the far end of the horizontal status
            // row.
            _calibrateButton.CSS.Box.MarginLeft = "auto";
            _calibrateButton.CSSUpdate();
            _calibrateButton.JS.OnClick += Calibrate_OnClick;
        }

        private void calibratedImage()
        {
            _calibratedImage = new OzGPC_Image();
            _calibratedImage.CSS.Box.Width = "18px";
            _calibratedImage.CSS.Box.Height = "18px";
            _calibratedImage.CSSUpdate();
        }

        /// <summary>
        /// The helper calls must run before the AddItems calls, because those calls read the fields
        /// the helpers assign. Otherwise null items would be added to the rows.
        /// </summary>
        private void Init()
        {
            OzGPC_Label noteLabel = new OzGPC_Label("Please calibrate your sensor before measuring RGB values.");

            OzGPC_List statusRow = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "10px",
            };
            statusRow.CSS.Box.AlignItems = BoxAlignItems.Center;
            statusRow.CSS.Box.Width = "100%";
            statusRow.CSSUpdate();

            this.calibratedImage();
            this.calibrateButton();
            // No status text is shown until SetValue calls SetCalibratedState.
            _calibratedLabel = new OzGPC_Label(string.Empty, true);
            _calibrationWindow = createCalibrationWindow();

            statusRow.AddItems(_calibratedLabel, _calibratedImage, _calibrateButton);
            // The dialog is added to the component tree here but stays hidden until
            // Calibrate_OnClick calls Show.
            this.AddItems(noteLabel, statusRow, _calibrationWindow);
        }

        private void Calibrate_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_calibrationWindow == null)
            {
                return;
            }

            _calibrationWindow.Show();
        }

        private OzGPC helpLabel()
        {
            OzGPC helpLabel = new OzGPC_Label(@"To begin calibration, please place a black surface close to the sight of the sensor, 
                then press 'Measure Black'. Afterwards, place a white surface in front of the sensor and press 'Measure White'.");

            helpLabel.CSS.Text.TextAlign = TextAlign.Center;
            helpLabel.CSSUpdate();

            return helpLabel;
        }

        /// <summary>
        /// Builds a blue button labelled "Measure " followed by the name, for example "Measure
        /// Black", and wires its click to the given handler.
        /// </summary>
        private OzGPC_Button measureColor(string name, EventHandler<OzAjaxUpdateArgs> eventHandler)
        {
            OzGPC_Button measureColor = new OzGPC_Button("Measure " + name);
            measureColor.Class = "OzBlueControlButton OzControlButton";
            measureColor.AddClass("RGBMeasureButton");

            measureColor.JS.OnClick += eventHandler;

            return measureColor;
        }

        /// <summary>
        /// Reads _measureBlack and _measureWhite, so it must run after createCalibrationWindow has
        /// assigned them.
        /// </summary>
        private OzGPC buttonList()
        {
            OzGPC_List buttonList = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "20px",
            };
            buttonList.CSS.Box.Width = "100%";
            buttonList.CSSUpdate();

            buttonList.AddItems(_measureBlack, _measureWhite);

            return buttonList;
        }

        /// <summary>
        /// Stacks the help text, the measure buttons and the progress label. The width is capped at
        /// 320px.
        /// </summary>
        private OzGPC verticalList()
        {
            OzGPC_List verticalList = new OzGPC_List();
            verticalList.CSS.Box.MaxWidth = "320px";
            verticalList.CSSUpdate();

            verticalList.AddItems(helpLabel(), buttonList(), _measureInfo);

            return verticalList;
        }

        private OzGPC_DialogWindow dialogWindow()
        {
            OzGPC_DialogWindow dialogWindow = new OzGPC_DialogWindow();
            dialogWindow.Title = new OzGPC_Label("RGB Sensor Calibration");

            dialogWindow.AddClass("RGBCalibration");
            dialogWindow.Content = verticalList();

            return dialogWindow;
        }

        /// <summary>
        /// The buttons and the info label are assigned before dialogWindow() runs, because
        /// verticalList and buttonList read these fields while building the dialog content.
        /// </summary>
        private OzGPC_DialogWindow createCalibrationWindow()
        {
            _measureBlack = measureColor("Black", MeasureBlack_OnClick);
            _measureWhite = measureColor("White", MeasureWhite_OnClick);
            _measureInfo = new OzGPC_Label();
            _measureInfo.AddClass("RGBMeasureInfo");

            return dialogWindow();
        }

        /// <summary>
        /// Clicks made before SetValue has attached a sensor do nothing.
        /// </summary>
        private void MeasureBlack_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_sensor == null)
            {
                return;
            }

            this.Measure("black");
        }
        private void MeasureWhite_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_sensor == null)
            {
                return;
            }

            this.Measure("white");
        }

        /// <summary>
        /// Measure does no null check of its own and relies on its callers to guard _sensor. For
        /// any connection state other than 1 the click is silently dropped and the buttons stay
        /// enabled. The reading itself arrives later through Sensor_OnValueChanged, which uses
        /// _lastMeasured to know which color was requested.
        /// </summary>
        private void Measure(string color)
        {
            if (_sensor.ConnectionState != 1)
            {
                return;
            }

            _sensor.RequestMeasurement();
            _lastMeasured = color;

            this.RefreshMeasureInfo(false);
        }

        /// <summary>
        /// With completed false it shows "Measuring..." and disables both buttons, so only one
        /// measurement can be pending. With true it shows "Finished measuring" and re-enables them.
        /// The Refresh calls push these changes to the page, and the method returns early once
        /// Dispose has nulled the controls.
        /// </summary>
        private void RefreshMeasureInfo(bool completed)
        {
            if (_measureInfo == null || _measureBlack == null || _measureWhite == null)
            {
                return;
            }

            if (!completed)
            {
                _measureInfo.Text = "Measuring...";

                _measureBlack.Enabled = false;
                _measureWhite.Enabled = false;
            }
            else
            {
                _measureInfo.Text = "Finished measuring";

                _measureBlack.Enabled = true;
                _measureWhite.Enabled = true;
            }

            _measureInfo.Refresh();
            _measureBlack.Refresh();
            _measureWhite.Refresh();
        }

        /// <summary>
        /// Consumes one reading per request. When a tag is pending and the arguments carry RGB
        /// data, Data is stored as one of the sensor's limits chosen by the tag. Non-RGB arguments
        /// are ignored and leave the tag pending.
        /// </summary>
        private void Sensor_OnValueChanged(object sender, OzSensorValueChangedArgs e)
        {
            if (string.IsNullOrEmpty(_lastMeasured))
            {
                return;
            }

            if (e is OzRGBValueChangedArgs)
            {
                OzRGBValueChangedArgs rgbValues = e as OzRGBValueChangedArgs;

                if (rgbValues == null)
                {
                    return;
                }

                if (_lastMeasured == "black")
                {
                    _sensor.MaxValues = rgbValues.Data;
                    this.RefreshMeasureInfo(completed: true);
                }
                else if (_lastMeasured == "white")
                {
                    _sensor.MinValues = rgbValues.Data;
                    this.RefreshMeasureInfo(completed: true);
                }

                // The tag is cleared even when it matches neither color, so later readings are
                // ignored until the next Measure.
                _lastMeasured = string.Empty;
            }
        }

        /// <summary>
        /// Runs when the sensor reports a calibration change. If the cached flag already matches,
        /// nothing happens and the dialog stays open. Otherwise the status row is refreshed on the
        /// page and the dialog is closed.
        /// </summary>
        private void Sensor_OnCalibrationChanged(object sender, EventArgs e)
        {
            bool isCalibrated = _sensor.IsCalibrated;

            if (_isCalibrated == isCalibrated)
            {
                return;
            }

            _isCalibrated = isCalibrated;
            // Passes true so the updated label, icon and button text are pushed to the page with
            // Refresh.
            this.SetCalibratedState(true);

            if (_calibrationWindow != null)
            {
                _calibrationWindow.Hide();
            }
        }

        /// <summary>
        /// Sets the status text, icon and button label from _isCalibrated. Without isRefresh it
        /// only sets control properties and calls no Refresh.
        /// </summary>
        private void SetCalibratedState(bool isRefresh = false)
        {
            if (_calibratedLabel == null || _calibratedImage == null)
            {
                return;
            }

            _calibratedLabel.Text = (_isCalibrated ? "Your sensor is calibrated" : "Please calibrate your sensor");
            _calibratedImage.Src = (_isCalibrated ? "green-tick.png" : "red-x.png");
            _calibrateButton.Label = (_isCalibrated ? "Recalibrate" : "Calibrate");

            if (isRefresh)
            {
                _calibratedLabel.Refresh();
                _calibratedImage.Refresh();
                _calibrateButton.Refresh();
            }
        }

        /// <summary>
        /// Component name property
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Component SetValue method
        /// </summary>
        /// <param name="value">Input value, in this case it is a RGBSensor instance</param>
        public void SetValue(object value)
        {
            // Values other than an OzRgbSensor are ignored.
            if (value is OzRgbSensor)
            {
                _sensor = value as OzRgbSensor;
                _sensor.OnValueChanged += Sensor_OnValueChanged;
                _sensor.OnCalibrationChanged += Sensor_OnCalibrationChanged;

                _isCalibrated = _sensor.IsCalibrated;
                // Called without a refresh, so it only sets control properties.
                this.SetCalibratedState();
            }
        }

        /// <summary>
        /// Component TryParse method
        /// </summary>
        /// <param name="request">Http request parameters</param>
        /// <param name="sender">Method caller object</param>
        /// <param name="from">Javascript variable that contains data for parsing</param>
        /// <param name="to">Output value</param>
        /// <returns>Result of the parsing</returns>
        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            // Returns true with a null output for every input.
            to = null;
            return true;
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        public override void Dispose()
        {
            // The first check skips locking when already disposed. The second check inside the
            // lock stops two concurrent calls from both releasing the children.
            if (base.IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (base.IsDisposed)
                {
                    return;
                }

                // Detaches the sensor handlers first, so sensor events raised during teardown no
                // longer reach this component.
                if (_sensor != null)
                {
                    _sensor.OnValueChanged -= Sensor_OnValueChanged;
                    _sensor.OnCalibrationChanged -= Sensor_OnCalibrationChanged;
                }

                // Each child is handled the same way: unhook its click handler, dispose it and
                // null the field. The nulled fields make the guards in RefreshMeasureInfo,
                // Calibrate_OnClick and SetCalibratedState return early.
                if (_calibrateButton != null)
                {
                    if (_calibrateButton.JS != null)
                    {
                        _calibrateButton.JS.OnClick -= Calibrate_OnClick;
                    }

                    _calibrateButton.Dispose();
                    _calibrateButton = null;
                }

                if (_measureBlack != null)
                {
                    if (_measureBlack.JS != null)
                    {
                        _measureBlack.JS.OnClick -= MeasureBlack_OnClick;
                    }

                    _measureBlack.Dispose();
                    _measureBlack = null;
                }

                if (_measureWhite != null)
                {
                    if (_measureWhite.JS != null)
                    {
                        _measureWhite.JS.OnClick -= MeasureWhite_OnClick;
                    }

                    _measureWhite.Dispose();
                    _measureWhite = null;
                }

                if (_calibratedLabel != null)
                {
                    _calibratedLabel.Dispose();
                    _calibratedLabel = null;
                }

                if (_calibratedImage != null)
                {
                    _calibratedImage.Dispose();
                    _calibratedImage = null;
                }

                if (_measureInfo != null)
                {
                    _measureInfo.Dispose();
                    _measureInfo = null;
                }

                if (_calibrationWindow != null)
                {
                    _calibrationWindow.Dispose();
                    _calibrationWindow = null;
                }

                // The base disposal runs last, after this component's own children have been
                // released.
                base.Dispose();
            }
        }
    }
}
