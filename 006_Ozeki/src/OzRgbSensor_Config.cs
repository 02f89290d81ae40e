/*
 * Holds the settings of an RGB sensor: a change limit, an above limit and a below limit for each
 * of red, green and blue. The form shows each one as an integer number picker in the "Change
 * limit", "Above limit" or "Below limit" group box on the General tab. The constructor starts all
 * nine per-channel limits at 0. The three inherited thresholds are redeclared with new so they can
 * carry DataMember here, while their values still live in the base properties.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzRgbSensor_Config", Namespace = "Ozeki")]
    [OzA_NiceTypeName("RGB Sensor")]
    [OzA_FormHeader(DescriptionLabel = "Configure your RGB sensor device settings.")]
    public class OzRgbSensor_Config : OzConfigOfPollingDevice
    {
        #region Properties

        /// <summary>
        /// The popup text tells the user that an event occurs when the red reading changes by more
        /// than this value.
        /// </summary>
        [DataMember]
        [OzA_Form("RedThreshold", Label = "Red threshold", Type = typeof(OzGPC_NumberPickerInt)
            , InitParameters = new object[] { "RedThreshold", 0, 0, 255 }, GroupBox = "Change limit", TabPage = "General",
            Popup = "Specify a number as the limit. An event occurs when the reading changes more than this value.")]

        public double RedThreshold { get; set; }

        /// <summary>
        /// Green counterpart of RedThreshold; DataMember keeps it in the serialized config.
        /// </summary>
        [DataMember]
        [OzA_Form("GreenThreshold", Label = "Green threshold", Type = typeof(OzGPC_NumberPickerInt)
            , InitParameters = new object[] { "GreenThreshold", 0, 0, 255 }, GroupBox = "Change limit", TabPage = "General",
            Popup = "Specify a number as the limit. An event occurs when the reading changes more than this value.")]

        public double GreenThreshold { get; set; }

        /// <summary>
        /// Blue counterpart of RedThreshold, in the same "Change limit" group box.
        /// </summary>
        [DataMember]
        [OzA_Form("BlueThreshold", Label = "Blue threshold", Type = typeof(OzGPC_NumberPickerInt)
            , InitParameters = new object[] { "BlueThreshold", 0, 0, 255 }, GroupBox = "Change limit", TabPage = "General",
            Popup = "Specify a number as the limit. An event occurs when the reading changes more than this value.")]

        public double BlueThreshold { get; set; }

        /// <summary>
        /// The popup text tells the user that an event occurs when the red reading rises above this
        /// value.
        /// </summary>
        [DataMember]
        [OzA_Form("RedAbove", Label = "Red above limit", Type = typeof(OzGPC_NumberPickerInt)
            , InitParameters = new object[] { "RedAbove", 0, 0, 255 }, GroupBox = "Above limit", TabPage = "General",
            Popup = "Specify a number as the limit. An event occurs when the reading gets higher than this value.")]

        public double RedAbove { get; set; }

        /// <summary>
        /// Green counterpart of RedAbove in the "Above limit" group box.
        /// </summary>
        [DataMember]
        [OzA_Form("GreenAbove", Label = "Green above limit", Type = typeof(OzGPC_NumberPickerInt)
            , InitParameters = new object[] { "GreenAbove", 0, 0, 255 }, GroupBox = "Above limit", TabPage = "General",
            Popup = "Specify a number as the limit. An event occurs when the reading gets higher than this value.")]

        public double GreenAbove { get; set; }

        [DataMember]
        [OzA_Form("BlueAbove", Label = "Blue above limit", Type = typeof(OzGPC_NumberPickerInt)
            , InitParameters = new object[] { "BlueAbove", 0, 0, 255 }, GroupBox = "Above limit", TabPage = "General",
            Popup = "Specify a number as the limit. An event occurs when the reading gets higher than this value.")]

        public double BlueAbove { get; set; }

        /// <summary>
        /// The popup text tells the user that an event occurs when the red reading falls below this
        /// value.
        /// </summary>
        [DataMember]
        [OzA_Form("RedBelow", Label = "Red below limit", Type = typeof(OzGPC_NumberPickerInt)
            , InitParameters = new object[] { "RedBelow", 0, 0, 255 }, GroupBox = "Below limit", TabPage = "General",
            Popup = "Specify a number as the limit. An event occurs when the reading gets lower than this value.")]

        public double RedBelow { get; set; }

        [DataMember]
        [OzA_Form("GreenBelow", Label = "Green below limit", Type = typeof(OzGPC_NumberPickerInt)
            , InitParameters = new object[] { "GreenBelow", 0, 0, 255 }, GroupBox = "Below limit", TabPage = "General",
            Popup = "Specify a number as the limit. An event occurs when the reading gets lower than this value.")]

        public double GreenBelow { get; set; }

        /// <summary>
        /// Blue counterpart of RedBelow and the last of the nine per-channel limits.
        /// </summary>
        [DataMember]
        [OzA_Form("BlueBelow", Label = "Blue below limit", Type = typeof(OzGPC_NumberPickerInt)
            , InitParameters = new object[] { "BlueBelow", 0, 0, 255 }, GroupBox = "Below limit", TabPage = "General",
            Popup = "Specify a number as the limit. An event occurs when the reading gets lower than this value.")]

        public double BlueBelow { get; set; }

        /// <summary>
        /// The new keyword hides the base property so it can carry DataMember, and both accessors
        /// forward to base, so either view of the object reads and writes the same value.
        /// </summary>
        [DataMember]
        public new double AboveThreshold { get => base.AboveThreshold; set => base.AboveThreshold = value; }

        [DataMember]
        public new double BelowThreshold { get => base.BelowThreshold; set => base.BelowThreshold = value; }

        /// <summary>
        /// Like the two thresholds above, this only forwards to the base property.
        /// </summary>
        [DataMember]
        public new double SignificantChangeThreshold { get => base.SignificantChangeThreshold; set => base.SignificantChangeThreshold = value; }

        #endregion Properties

        /// <summary>
        /// DataContractSerializer does not run constructors, so these zeros apply to newly created
        /// configs, while loaded configs take the stored values.
        /// </summary>
        public OzRgbSensor_Config()
        {
            RedThreshold = 0;
            GreenThreshold = 0;
            BlueThreshold = 0;

            RedAbove = 0;
            GreenAbove = 0;
            BlueAbove = 0;

            RedBelow = 0;
            GreenBelow = 0;
            BlueBelow = 0;
        }
    }
}
