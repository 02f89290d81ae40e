        
/*
 * Configuration type for the LCD display device, reusing the serial device settings.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("LCD Display")]
    [OzA_Icon("LcdControllerTypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your LCD Display device.")]
    public class OzLcdControllerConfig:OzConf_DeviceSerial
    { }
}
