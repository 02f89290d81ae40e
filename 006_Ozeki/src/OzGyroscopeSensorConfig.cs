/*
 * Configuration type for the gyroscope controller that adds no settings beyond
 * OzConf_DeviceSerial; its attributes supply the form's type name, header text and icon.
 */
namespace Ozeki
{
    #region Controller GUI Info Annotation Atributes

    [OzA_NiceTypeName("Gyroscope")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your Gyroscope controller.")]
    [OzA_Icon("GyroControllerMPU6050TypeIcon.svg")]
    #endregion

#pragma warning disable CS0419 // Ambiguous reference in cref attribute
    public class OzGyroscopeSensorConfig : OzConf_DeviceSerial
#pragma warning restore CS0419 // Ambiguous reference in cref attribute
    {
        public OzGyroscopeSensorConfig()
        {
        }
    }
}
