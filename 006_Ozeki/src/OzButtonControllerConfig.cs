/*
 * Settings for a digital input such as a push button: an inverted-logic flag, plus a
 * sliding-window option and its window length in seconds, all on the Advanced tab.
 */
using System;
using System.Runtime.Serialization;
using A = Ozeki.Base.Attributes.OzA;

namespace Ozeki
{
    [OzA_NiceTypeName("Button")]
    [OzA_FormHeader(DescriptionLabel = "Configure your digital input device. This can be a simple push button, or a more sophisticated digital input.")]
    [OzA_Icon("ButtonControllerTypeIcon.svg")]
    public class OzButtonControllerConfig : OzConf_DeviceSerial
    {
        [DataMember]
        [OzA_Form("ActiveLow", Type = typeof(OzGPC_CheckBox), Description = "Please enable the following checbox if you wish to invert the logic level.", Popup = "When the logic level is high, the button controller will send an ON message, when the logic level is low it will send an OFF message. By enabling this checkbox, you may change this behaviour,", Label = "", LabelPosition = A.LabelPosition.Right, After = "Active low", GroupBoxHidden = true, GroupBox = "Logic level", TabPage = "Advanced")]
        public bool ActiveLow { get; set; }

        [DataMember]
        [OzA_Form("UseSlidingWindow", Label = "", LabelPosition = A.LabelPosition.Right, After = "<b>Use sliding window</b>", GroupBox = "Measurement", TabPage = "Advanced",
            GroupBoxHidden = true,
            Description = "Use sliding window based measurement to avoid prell effect.")]
        public bool UseSlidingWindow { get; set; }

        /// <summary>
        /// The form's editable range is 0 to Int32.MaxValue seconds.
        /// </summary>
        [DataMember]
        [OzA_Form("WindowSizeInSeconds", Label = "Window size", GroupBox = "Measurement", TabPage="Advanced", InitParameters = new object[] { 0, Int32.MaxValue }, After = "sec", CSSLabel = "max-width: 40px;", Popup = "The last measurement is reported if no other measurement comes in for the amount of seconds you provided.")]
        public int WindowSizeInSeconds { get; set; }

        /// <summary>
        /// WindowSizeInSeconds starts at 2 for every newly constructed instance. ActiveLow is set
        /// separately in InitLoadedOrCreated2.
        /// </summary>
        public OzButtonControllerConfig()
            : base()
        {
            this.WindowSizeInSeconds = 2;
        }

        /// <summary>
        /// Sealed, so subclasses cannot change this step. A newly created config gets ActiveLow =
        /// true, while a loaded config keeps its stored value because the method returns early for
        /// Loaded.
        /// </summary>
        protected sealed override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Loaded) return;

            this.ActiveLow = true;
        }
    }
}
