/*
 * Test panel for OzAnalogSensor. The constructor hooks four sensor events so that each reading
 * appears in the panel's event list, and a 'Measure' button asks the sensor for a new reading.
 * OnValueChanged and OnSignificantValueChanged share one handler, so both show as 'value: ...'.
 * Dispose removes the same four handlers and the button under the SYNC lock.
 */
namespace Ozeki
{
    public class OzGPC_AnalogSensorTest : OzGPC_Device
    {
        /// <summary>
        /// Hides the base property with a typed view. The 'as' cast gives null if the device is not
        /// an OzAnalogSensor, which Dispose checks for.
        /// </summary>
        public new OzAnalogSensor ControlledDevice { get { return base.ControlledDevice as OzAnalogSensor; } }
        private OzGPC_Button _buttonGetValue;

        public OzGPC_AnalogSensorTest(OzAnalogSensor controlledDevice) : base(controlledDevice)
        {
            this.ControlledDevice.OnValueChanged += ControlledDevice_OnSignificantValueChanged;
            this.ControlledDevice.OnAboveValueChanged += ControlledDevice_OnAboveValueChanged;
            this.ControlledDevice.OnBelowValueChanged += ControlledDevice_OnBelowValueChanged;
            this.ControlledDevice.OnSignificantValueChanged += ControlledDevice_OnSignificantValueChanged;
        }

        private void ControlledDevice_OnSignificantValueChanged(object sender, OzSensorValueChangedArgs e)
        {
            AppendEvent("value: " + e.Value.ToString());
        }

        private void ControlledDevice_OnBelowValueChanged(object sender, OzSensorValueChangedArgs e)
        {
            AppendEvent("below value: " + e.Value.ToString());
        }

        private void ControlledDevice_OnAboveValueChanged(object sender, OzSensorValueChangedArgs e)
        {
            AppendEvent("above value: " + e.Value.ToString());
        }

        /// <summary>
        /// Disposes any earlier button first, so repeated calls leave only one button with a click
        /// handler attached.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            DisposeButtonGet();

            _buttonGetValue = new OzGPC_Button("Measure");
            _buttonGetValue.JS.OnClick += GetValue_OnClick;

            return _buttonGetValue;
        }

        /// <summary>
        /// The click only queues a measurement request. The reading shows up later through the
        /// subscribed event handlers.
        /// </summary>
        private void GetValue_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            ControlledDevice.RequestMeasurement();
        }

        /// <summary>
        /// IsDisposed is checked before the lock and again inside it, so concurrent calls unhook
        /// the handlers and call base.Dispose only once.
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

                if (ControlledDevice != null)
                {
                    this.ControlledDevice.OnValueChanged -= ControlledDevice_OnSignificantValueChanged;
                    this.ControlledDevice.OnAboveValueChanged -= ControlledDevice_OnAboveValueChanged;
                    this.ControlledDevice.OnBelowValueChanged -= ControlledDevice_OnBelowValueChanged;
                    this.ControlledDevice.OnSignificantValueChanged -= ControlledDevice_OnSignificantValueChanged;
                }

                DisposeButtonGet();

                base.Dispose();
            }
        }

        /// <summary>
        /// Does nothing when no button exists. Otherwise it detaches the click handler before
        /// disposing the button and clears the field, so a later call finds null.
        /// </summary>
        private void DisposeButtonGet()
        {
            if (_buttonGetValue == null)
            {
                return;
            }

            _buttonGetValue.JS.OnClick -= GetValue_OnClick;
            _buttonGetValue.Dispose();
            _buttonGetValue = null;
        }
    }
}
