/*
 * Registers a set of serial device classes, sensors and actuators, with the type selector keyed on
 * OzC_DeviceSerial. All of the work happens in CreateFeatures; CreateTypes and CreateApps are
 * empty overrides. The loader keeps no state of its own, so the three overrides do not depend on
 * one another's results.
 */
namespace Ozeki
{
    public class Loader_Sensors : OzLoader
    {
        /// <summary>
        /// Left empty: this loader defines no types of its own.
        /// </summary>
        public override void CreateTypes(object context)
        {

        }
        
        /// <summary>
        /// Twenty classes are passed to RegisterType, one call each and in the order listed. A new
        /// serial device class needs its own line here to be registered under OzC_DeviceSerial.
        /// </summary>
        public override void CreateFeatures(object context)
        {
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(Oz433MhzTransceiver));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzAnalogSensor));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzButtonController));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzBuzzerController));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzDCMotorControllerL298N));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzDHTSensor));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzGyroscopeSensor));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzIRTransceiver));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzJoystickController));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzLcdController));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzNfcReader));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzOpticalGateController));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzRgbLedController));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzRgbSensor));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzRotaryController));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzServoController));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzStepperMotorMultiController));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzSwitchController));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzTemperatureController));
            OzTypeSelector_Reg<OzC_DeviceSerial>.RegisterType(typeof(OzUltraSonicSensor));
        }
        
        /// <summary>
        /// Left empty: this loader contributes no apps.
        /// </summary>
        public override void CreateApps(object context)
        {

        }
    }
}
