/*
 * Settings for the analog sensor. On top of the polling-device config it adds one serialized flag,
 * ReportImmediately, shown as a checkbox on the Advanced tab and set to true by the constructor.
 */
using System;
using System.Runtime.Serialization;
using A = Ozeki.Base.Attributes.OzA;

namespace Ozeki
{
    [DataContract(Name = "OzAnalogSensorConfig", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Analog Sensor")]
    [OzA_FormHeader(DescriptionLabel = "Configure the settings of your Analog sensor device.")]
    [OzA_Icon("ButtonControllerTypeIcon.svg")]
    public class OzAnalogSensorConfig : OzConfigOfPollingDevice
    {
        /// <summary>
        /// When true, OzAnalogSensor sends each forwarded value straight to the engine and skips
        /// its poll, above, below and significant-change checks.
        /// </summary>
        [DataMember]
        [OzA_Form(nameof(ReportImmediately), Type = typeof(OzGPC_CheckBox), Description = "Report above/below/significant change immediately.", Popup = "By default changes in value are report when the periodic read is scheduled. It is possible to do continuous reading, to detect changes immediately when they happen. Check this option to perform immediate reporting.", Label = "", LabelPosition = A.LabelPosition.Right, GroupBox = "Asynchronous reporting", TabPage = "Advanced", Order = 50, After = "Report immediately")]
        public bool ReportImmediately { get; set; }

        /// <summary>
        /// This default applies to configs built with this constructor.
        /// </summary>
        public OzAnalogSensorConfig()
        {
            ReportImmediately = true;
        }
    }
}
