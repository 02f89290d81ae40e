/*
 * Adds nothing to OzAnalogSensorConfig; its attributes only give temperature controllers their own
 * name, form header and icon.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Temperature controller")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your Temperature controller device.")]
    [OzA_Icon("TemperatureControllerTypeIcon.svg")]
    public class OzTemperatureControllerConfig : OzAnalogSensorConfig
    {
    }
}
