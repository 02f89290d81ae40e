
/*
 * A serial device config for the DHT controller that adds only a display name, a form description
 * label and an icon.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("DHT Controller")]
    [OzA_FormHeader(DescriptionLabel = "Setup your digital temperature/humidity (DHT) sensor.")]
    [OzA_Icon("OzDHTController_TypeIcon.svg")] 
    public class OzDHTControllerConfig : OzConf_DeviceSerial { }
}
