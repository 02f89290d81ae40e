/*
 * Shows an RGB sensor's readings as the background colour of a box in a web GUI and lets the user
 * ask for a measurement. The constructor subscribes to the sensor's value-changed event, and
 * GetTestGPC builds the colour box and a Measure button. A click checks that the device is Idle
 * and calibrated before requesting a measurement. Incoming readings are remapped to RGB by the
 * device and painted onto the box. Dispose unhooks the click handler and disposes both controls
 * under the SYNC lock, then disposes the base.
 */
namespace Ozeki
{
    /// <summary>
    /// Class OzGPC_RgbSensor_Test implements a GPC to control and test an RGB sensor.
    /// </summary>
    public class OzGPC_RgbSensor_Test : OzGPC_Device
    {
        /// <summary>
        /// Created only by GetTestGPC and null until then, so ChangeColor drops any reading that
        /// arrives before the test GUI has been built.
        /// </summary>
        private OzGPC_Container _rgbContainer;
        private OzGPC_Button _buttonMeasure;

        /// <summary>
        /// Gets the controlled device.
        /// </summary>
        /// <value>The controlled device.</value>
        public new OzRgbSensor ControlledDevice => base.ControlledDevice as OzRgbSensor;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="OzGPC_RgbSensor_Test" /> class.
        /// </summary>
        /// <param name="controlledDevice">The controlled device.</param>
        public OzGPC_RgbSensor_Test(OzRgbSensor controlledDevice) : base(controlledDevice)
        {
            // The constructor takes an OzRgbSensor, so the `as` cast in ControlledDevice succeeds
            // here and readings reach RGBSensor_OnValueChanged from construction on.
            ControlledDevice.OnValueChanged += RGBSensor_OnValueChanged;
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Gets the input gpc.
        /// </summary>
        /// <returns>OzGPC.</returns>
        public override OzGPC GetInputGPC()
        {
            return null;
        }

        /// <summary>
        /// Gets the test gpc.
        /// </summary>
        /// <returns>OzGPC.</returns>
        public override OzGPC GetTestGPC()
        {
            // Each call builds a new container and button and overwrites both fields, so
            // ChangeColor and Dispose act on the most recently built pair.
            _rgbContainer = new OzGPC_Container();
            _rgbContainer.CSS.Border.Border = "1px solid #9f9f9f";
            _rgbContainer.CSS.Box.Height = "70px";
            _rgbContainer.CSS.Box.Width = "300px";

            _rgbContainer.CSSUpdate();

            _buttonMeasure = new OzGPC_Button("Measure");
            _buttonMeasure.JS.OnClick += Measure_OnClick;

            // The list holds the colour box first and the Measure button after it.
            var result = new OzGPC_List();
            result.AddItems(_rgbContainer, _buttonMeasure);

            return result;
        }

        #endregion Public methods

        #region Private methods

        private void ChangeColor(OzRgbData data)
        {
            if (_rgbContainer == null)
            {
                return;
            }

            // Builds a CSS colour from the three channels, e.g. Red 255, Green 128, Blue 0 gives
            // "rgb(255,128,0)".
            var colorCode = $"rgb({data.Red},{data.Green},{data.Blue})";
            _rgbContainer.CSS.Background.Background = colorCode;
            _rgbContainer.RefreshStyle();
        }

        private void Measure_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Any connection state other than Idle alerts every browser and returns without
            // requesting a measurement.
            if (ControlledDevice.ConnectionState != OzConnectionState.Idle) // Device is busy
            {
                AlertAllBrowsers("Sensor is not connected!", null);
                return;
            }

            // Calibration is required before measuring; an uncalibrated device gets an alert and
            // no request.
            if (!ControlledDevice.IsCalibrated)
            {
                AlertAllBrowsers("Sensor is not calibrated!<br>" +
                                 "Please calibrate your device before you start measuring.", null);
                return;
            }

            // Nothing is painted here; the box changes only when RGBSensor_OnValueChanged receives
            // a reading.
            ControlledDevice.RequestMeasurement();
        }

        private void RGBSensor_OnValueChanged(object sender, OzSensorValueChangedArgs e)
        {
            // Readings from an uncalibrated device are ignored, so the box keeps its previous
            // colour.
            if (!ControlledDevice.IsCalibrated)
            {
                return;
            }

            // Events whose arguments are not OzRGBValueChangedArgs carry no RGB data and are
            // skipped.
            if (!(e is OzRGBValueChangedArgs args))
            {
                return;
            }

            var data = ControlledDevice.RemapMicrosecondsToRGB(args.Data);
            ChangeColor(data);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.  <see cref="M:IDisposable.Dispose" />
        /// </summary>
        public override void Dispose()
        {
            // The flag is checked once without the lock for a quick exit and again inside it,
            // because another thread may have disposed while this one waited.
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

                if (_buttonMeasure != null)
                {
                    // The click handler is removed only when JS exists, so a button without JS is
                    // still disposed.
                    if (_buttonMeasure.JS != null)
                    {
                        _buttonMeasure.JS.OnClick -= Measure_OnClick;
                    }

                    _buttonMeasure.Dispose();
                    _buttonMeasure = null;
                }

                if (_rgbContainer != null)
                {
                    _rgbContainer.Dispose();
                    _rgbContainer = null;
                }

                // The base is disposed last, after this class has released its own controls.
                base.Dispose();
            }
        }

        #endregion Private methods
    }
}
