/*
 * Configuration type for the IR transceiver that adds nothing beyond the serial device
 * configuration except display attributes.
 */
namespace Ozeki
{
    #region Config

    [OzA_NiceTypeName("IR transceiver")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your IR transceiver device.")]
    [OzA_Icon("IR_Transceiver.svg")]

    public class OzIRTransceiverConfig : OzConf_DeviceSerial
    {
    }
    #endregion
}
