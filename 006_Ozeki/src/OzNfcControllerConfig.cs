/*
 * Configuration type for an NFC controller device; it adds no settings beyond the inherited serial
 * device configuration.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("NFC controller")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your NFC controller device.")]
    [OzA_Icon("NfcControllerTypeIcon.svg")]
    public class OzNfcControllerConfig : OzConf_DeviceSerial
    {
    }
}
