
/*
 * A serial device config for the EEPROM controller that adds only a display name, a form
 * description label and an icon.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("EEPROM")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your EEPROM controller.")]
    [OzA_Icon("OzEEPROMController_icon.svg")]
    public class OzEEPROMControllerConfig : OzConf_DeviceSerial { }
}
