/*
 * Builds the button's test panel and event log view. A pullup switch and a Get state button send
 * commands through the controlled OzButtonController, and each OnButtonStateChanged value is
 * appended as a timestamped "on" or "off" line. The event subscription starts in the constructor
 * and the control handlers in GetTestGPC; Dispose removes all of them under SYNC.
 */
namespace Ozeki
{
    public class OzGPC_OzButtonController : OzGPC_Device
    {
        private OzGPC_SwitchButton _sbPullup;
        private OzGPC_Button _btnGetState;

        /// <summary>
        /// Casts the base device with as, so the result is null if the base holds something other
        /// than an OzButtonController.
        /// </summary>
        public OzButtonController ControlledDevice => (base.ControlledDevice as OzButtonController);

        public OzGPC_OzButtonController(OzButtonController buttonControllerInstance) : base(buttonControllerInstance)
        {
            // Subscribing here means state changes are logged even before GetTestGPC builds the
            // controls.
            ControlledDevice.OnButtonStateChanged += ButtonController_ButtonStateChanged;
        }

        public override OzGPC GetTestGPC()
        {
            // PullUp
            OzGPC_Label label = new OzGPC_Label("Enable pullup: ");
            // The switch starts unchecked regardless of the device's current PullupState.
            _sbPullup = new OzGPC_SwitchButton
            {
                IsChecked = false
            };
            _sbPullup.OnSwitchOn += Pullup_OnSwitchOn;
            _sbPullup.OnSwitchOff += Pullup_OnSwitchOff;
            OzGPC_List list = new OzGPC_List
            {
                Orientation = OzListItemType.Horizontal
            };
            list.AddItems(label, _sbPullup);
            // GetState
            _btnGetState = new OzGPC_Button("Get state");
            _btnGetState.JS.OnClick += GetState_OnClick;

            OzGPC_List list1 = new OzGPC_List();
            list1.AddItems(list, _btnGetState);

            return list1;
        }

        private void GetState_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            this.ControlledDevice.SendGetState();
        }

        private void Pullup_OnSwitchOn(object sender, OzAjaxUpdateArgs e)
        {
            this.ControlledDevice.SendEnablePullup(OzButtonController.PullupMode.Enable);
        }

        private void Pullup_OnSwitchOff(object sender, OzAjaxUpdateArgs e)
        {
            this.ControlledDevice.SendEnablePullup(OzButtonController.PullupMode.Disable);
        }

        private void ButtonController_ButtonStateChanged(object sender, ButtonChangedEventArgs e)
        {
            string descState;

            // e.State is the value after the controller's ActiveLow inversion, so "on" follows the
            // configured polarity.
            if (e.State)
                descState = "on";
            else
                descState = "off";

            AppendEvent(OzDateTime.Now.ToString() + " " + descState);
        }


        public override void Dispose()
        {
            // IsDisposed is tested again after acquiring SYNC, because another call may have
            // changed it while this one waited.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (ControlledDevice != null)
                {
                    // Detaching from the device stops state events from reaching a panel that is
                    // being torn down.
                    ControlledDevice.OnButtonStateChanged -= ButtonController_ButtonStateChanged;
                }

                if (_sbPullup != null)
                {
                    _sbPullup.OnSwitchOn -= Pullup_OnSwitchOn;
                    _sbPullup.OnSwitchOff -= Pullup_OnSwitchOff;
                    _sbPullup.Dispose();
                    _sbPullup = null;
                }

                if (_btnGetState != null)
                {
                    _btnGetState.JS.OnClick -= GetState_OnClick;
                    _btnGetState.Dispose();
                    _btnGetState = null;
                }

                base.Dispose();
            }
        }
    }
}
