/*
 * Empty configuration type for the DC motor device: it inherits the serial settings and adds only
 * display attributes.
 */
using System.Runtime.Serialization.Json;

namespace Ozeki
{
    [OzA_NiceTypeName("DC Motor")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your DC Motor controller device.")]
    [OzA_Icon("DCMotorControllerL298NTypeIcon.svg")]

    public class OzDCMotorControllerL298NDeviceConfig : OzConf_DeviceSerial
    {
    }
}
