/*
 * Holds the serialized settings of a switch controller. On top of the base serial device settings
 * it adds ActiveLow, shown as a checkbox on the Advanced tab.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzSwitchControllerConfig", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Switch controller")]
    [OzA_Icon("SwitchControllerTypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel =
        "Configure the switch controller on your device. The switch controller can output a simple High/Low or an adjusted PWM output.")]
    public class OzSwitchControllerConfig : OzConf_DeviceSerial
    {
        /// <summary>
        /// Read by OzSwitchController.SendSwitchOnOff, which inverts the on/off state when this is
        /// true; SendPwmChange does not read it, so PWM values are sent as given.
        /// </summary>
        [DataMember]
        [OzA_Form("ActiveLow", Label = "Active low", TabPage = "Advanced", GroupBox = "Logic level", GroupBoxHidden = true,
            Description = @"The following checkbox can be used to change the behaviour of the switch to active low.
                Active low means the levels are inverted, meaning off will set the voltage level to high and on will set the voltage level to low.",
            Popup = "Active high means: logic low input (0) = \"off\", logic high input (1) = \"on\".<br/>" +
                          "Active low means: logic high input (1) = \"off\", logic low input (0) = \"on\".")]
        public bool ActiveLow { get; set; }

        public OzSwitchControllerConfig() : base()
        {
            // New configs start active high.
            ActiveLow = false;
        }
    }
}
