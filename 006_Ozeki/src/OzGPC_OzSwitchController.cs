/*
 * Builds the test panel for a switch controller, with one row holding an on/off switch and one
 * holding a PWM percentage box and a Set button, and turns their events into commands on the
 * controlled device. GetTestGPC creates the controls and stores them in fields. The handlers read
 * those fields, and Dispose unhooks and releases them.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_OzSwitchController : OzGPC_Device
    {
        private OzGPC_Button _btnSet;
        private OzGPC_TextBox _tbLuminance;
        private OzGPC_SwitchButton _sbOnOff;

        /// <summary>
        /// Hides the base property with the switch type; the as cast yields null if the base holds
        /// a device of another type.
        /// </summary>
        public new OzSwitchController ControlledDevice => base.ControlledDevice as OzSwitchController;

        public OzGPC_OzSwitchController(OzSwitchController switchControllerInstance) : base(switchControllerInstance) { }

        /// <summary>
        /// IsDisposed is checked before the SYNC lock and again inside it, so two threads disposing
        /// at once release the controls only once. Each handler is removed before its control is
        /// disposed, and base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                if (_sbOnOff != null)
                {
                    _sbOnOff.OnSwitchOn -= OnOff_OnSwitch;
                    _sbOnOff.OnSwitchOff -= OnOff_OnSwitch;
                    _sbOnOff.Dispose();
                    _sbOnOff = null;
                }
                if (_btnSet != null)
                {
                    _btnSet.JS.OnClick -= SetLuminance_OnClick;
                    _btnSet.Dispose();
                    _btnSet = null;
                }
                if (_tbLuminance != null)
                {
                    _tbLuminance.Dispose();
                    _tbLuminance = null;
                }
                base.Dispose();
            }
        }

        private OzGPC onOffList()
        {
            _sbOnOff = new OzGPC_SwitchButton { IsChecked = false };
            _sbOnOff.OnSwitchOn += OnOff_OnSwitch;
            _sbOnOff.OnSwitchOff += OnOff_OnSwitch;
            var lInfo = new OzGPC_List { Orientation = OzListItemType.Horisontal, ItemDistance = "5px" };
            lInfo.AddItems(
                new OzGPC_Label("On/Off: "),
                _sbOnOff
            );
            return lInfo;
        }

        private OzGPC luminanceList()
        {
            _tbLuminance = new OzGPC_TextBox("luminance", "100");
            _tbLuminance.CSS.Box.Width = "100px";
            _tbLuminance.CSSUpdate();

            _btnSet = new OzGPC_Button("Set");
            _btnSet.JS.OnClick += SetLuminance_OnClick;

            var lInfo = new OzGPC_List { Orientation = OzListItemType.Horisontal, ItemDistance = "5px" };
            lInfo.AddItems(
                new OzGPC_Label("PWM (%): "),
                _tbLuminance,
                _btnSet
                );
            return lInfo;
        }
        /// <summary>
        /// Each call builds new controls through onOffList and luminanceList and overwrites the
        /// fields, so the handlers and Dispose work with the latest ones.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            var lstGPC = new List<OzGPC>()
            {
                onOffList(),
                luminanceList()
            };
            var depGPC = new OzGPC_List { ItemDistance = "10px" };
            depGPC.AddRange(lstGPC);
            return depGPC;
        }
        /// <summary>
        /// Both OnSwitchOn and OnSwitchOff land here, and the switch's IsChecked is sent as the
        /// state.
        /// </summary>
        private void OnOff_OnSwitch(object sender, OzAjaxUpdateArgs e)
        {
            if (_sbOnOff != null)
                ControlledDevice.SendSwitchOnOff(_sbOnOff.IsChecked);
        }
        private void SetLuminance_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Text that is not a whole number, such as 12.5 or abc, makes the method return
            // without sending anything.
            var isUint = int.TryParse(_tbLuminance.Value, out var pwm);
            if (!isUint)
                return;

            if (pwm > 100) pwm = 100;
            else if (pwm < 0) pwm = 0;

            // Converts the clamped percent to 0..255 with integer division. For example, 50 gives
            // 12750 / 100 = 127, 100 gives 255, and 150 is first clamped to 100.
            ControlledDevice.SendPwmChange(255 * pwm / 100);
        }
    }
}
