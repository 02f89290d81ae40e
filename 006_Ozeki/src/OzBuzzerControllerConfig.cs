/*
 * Holds the buzzer's settings; it adds no members to the serial device configuration, only display
 * attributes.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Buzzer")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your Buzzer device.")]
    [OzA_Icon("BuzzerControllerTypeIcon.svg")]
    public class OzBuzzerControllerConfig : OzConf_DeviceSerial
    {
    }
}
