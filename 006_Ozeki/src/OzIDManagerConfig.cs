namespace Ozeki
{

    /// <summary>
    /// This class holds the configuration of the ID Manager device.
    /// </summary>
    [OzA_NiceTypeName("ID Manager")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your ID Manager device.")]
    [OzA_Icon("OzIDManager.svg")]
    public class OzIDManagerConfig : OzConf_DeviceSerial
    {
    }
}
