/*
 * Shows a temperature controller in the GUI. It has no input panel, its test panel is a separate
 * control, and it writes a line to the device's event list for each heater info, set-temperature
 * and temperature-reached event. The constructor subscribes to those three events and Dispose
 * removes the same three handlers.
 */
using Ozeki;

namespace Ozeki
{
    public class OzGPC_OzTemperatureController : OzGPC_Device
    {
        public OzTemperatureController TemperatureController => ControlledDevice as OzTemperatureController;

        public OzGPC_OzTemperatureController(OzTemperatureController temperatureControllerInstance) : base(temperatureControllerInstance)
        {
            TemperatureController.OnHeaterInfoReceived += TemperatureController_OnHeaterInfoReceived;
            TemperatureController.OnTemperatureSet += TemperatureController_OnTemperatureSet;
            TemperatureController.OnTemperatureReached += TemperatureController_OnTemperatureReached;
        }

        public override OzGPC GetInputGPC()
        {
            return new OzGPC_Null();
        }

        public override OzGPC GetTestGPC()
        {
            return new OzGPC_OzTemperatureController_Test(TemperatureController);
        }

        private void TemperatureController_OnTemperatureReached(object sender, OzHeaterEventArgs e)
        {
            // The temperature is turned into text by string concatenation, so OzTemperature's
            // ToString decides the format.
            AppendEvent("Temperature reached: " + e.Temperature);
        }

        private void TemperatureController_OnTemperatureSet(object sender, OzHeaterEventArgs e)
        {
            AppendEvent("Set temperature: " + e.Temperature);
        }

        private void TemperatureController_OnHeaterInfoReceived(object sender, OzHeaterEventArgs e)
        {
            AppendEvent("Heater info received: " + e.Temperature);
        }

        /// <summary>
        /// The IsDisposed check before and inside the SYNC lock lets only one caller unhook the
        /// events. Once unhooked, the controller's events no longer call into this disposed object.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                if (TemperatureController != null)
                {
                    TemperatureController.OnHeaterInfoReceived -= TemperatureController_OnHeaterInfoReceived;
                    TemperatureController.OnTemperatureSet -= TemperatureController_OnTemperatureSet;
                    TemperatureController.OnTemperatureReached -= TemperatureController_OnTemperatureReached;
                }
                base.Dispose();
            }
        }
    }
}
