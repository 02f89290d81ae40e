namespace Ozeki {
  /// <summary>
  /// The configuration of the OzRotaryController
  /// </summary>
  [OzA_NiceTypeName("Rotary controller")]
  [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your Rotary controller device.")]
  [OzA_Icon("RotaryControllerTypeIcon.svg")]
  public class OzRotaryControllerConfig : OzConf_DeviceSerial {

  }

}
