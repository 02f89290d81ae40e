using System;
using System.Diagnostics;

namespace Ozeki
{
    /*
        This example represents a how to create a GPC to a device.
        To accomplish it, you need to specify which class is using the GPC and declare it.
        You need to create OzGPC entities and place them into the GPC.
        
        In our example, the class we will show to the user is OzTemperatureController, and we want to
        show and manage its functionalities with a GPC.

        In our example it create the GPC for the OzTemperatureController. It has 3 functionalities, that we
        add with Add(). The first one is a thermostat. In the setForm method we create a form to let the user
        choose the temperature to set. The heaterInfoList method adds a Switch to let the user choose if we want,
        that the device sends its heater's information to us.
    */
    public class OzGPC_OzTemperatureController_Test : OzGPC_List
    {
        #region declarations
        OzGPC_Label _lbDesiredTemp;
        OzGPC_TextBox _textboxSetTemp;
        OzGPC_SwitchButton _checkboxHeaterInfo;
        OzGPC_Button _buttonSetTemp;

        OzTemperatureController _controller;
        OzGPC_Thermostat _myThermostat;
        #endregion

        #region OzGPC methods
        /// <summary>
        /// Builds the "Set:" row of a label, a text box and an OK button. Clicking OK reads the
        /// text box in buttonSetTemp_OnClick.
        /// </summary>
        OzGPC setForm()
        {
            this._textboxSetTemp = new OzGPC_TextBox("Temperature", "", "Celsius");
            this._textboxSetTemp.CSS.Box.Width = "85px";
            this._textboxSetTemp.CSSUpdate();
            this._buttonSetTemp = new OzGPC_Button("OK");
            this._buttonSetTemp.CSS.Box.MinWidth = "auto";
            this._buttonSetTemp.CSSUpdate();
            this._buttonSetTemp.JS.OnClick += buttonSetTemp_OnClick;
            OzGPC_List list = new OzGPC_List();
            list.Orientation = OzListItemType.Horizontal;
            list.CSS.Box.AlignItems = BoxAlignItems.Center;
            list.CSSUpdate();
            list.ItemDistance = "5px";
            list.AddItems(new OzGPC_Label("Set:", true), this._textboxSetTemp, this._buttonSetTemp);

            return list;
        }

        /// <summary>
        /// The switch starts in the state of _controller.HeaterInfo, so _controller must be
        /// assigned before this runs. On calls TurnOnTemperaturePolling(2000); off calls
        /// TurnHeaterInfoOff.
        /// </summary>
        OzGPC heaterInfoList() // a switch to show the heater info
        {
            this._checkboxHeaterInfo = new OzGPC_SwitchButton();
            if (this._controller.HeaterInfo)
                this._checkboxHeaterInfo.IsChecked = true;
            else
                this._checkboxHeaterInfo.IsChecked = false;
            this._checkboxHeaterInfo.OnSwitchOn += CheckboxHeaterInfo_Checked;
            this._checkboxHeaterInfo.OnSwitchOff += CheckboxHeaterInfo_UnChecked;

            OzGPC_List list = new OzGPC_List();
            list.Orientation = OzListItemType.Horizontal;
            list.ItemDistance = "5px";
            list.AddItems(new OzGPC_Label("Display temperature:"), this._checkboxHeaterInfo);

            return list;
        }
        #endregion
        /// <summary>
        /// With 3 different Controls it is creating a nice Gui for the controller, when the GPC is created
        /// a new thermostat is created as well. The Gpc is being added to the web interface, when the heater
        /// send its information, it is updating the thermostat.
        /// </summary>
        public OzGPC_OzTemperatureController_Test(OzTemperatureController controller)
        {
            // Order matters. heaterInfoList reads _controller, and CreateThermostat creates
            // _lbDesiredTemp, which TempretaureSet needs. Events are subscribed last so no handler
            // runs before all fields exist.
            this._controller = controller;
            this._myThermostat = CreateThermostat(controller.Name);
            base.Add(this._myThermostat);
            base.Add(this.setForm());
            base.Add(this.heaterInfoList());
            this._controller.OnHeaterInfoReceived += TemperatureController_OnHeaterInfoReceived;
            this._controller.OnTemperatureSet += TemperatureController_OnTemperatureSet;
        }

        void TemperatureController_OnTemperatureSet(object sender, OzHeaterEventArgs e)
        {
            this.TempretaureSet(e.Temperature);
        }

        void TemperatureController_OnHeaterInfoReceived(object sender, OzHeaterEventArgs e)
        {
            // A report arriving means reporting is active, so the switch is brought into line with
            // it.
            if (!this._checkboxHeaterInfo.IsChecked)
            {
                this._checkboxHeaterInfo.IsChecked = true;
                this._checkboxHeaterInfo.Refresh();
            }
            this._myThermostat.Temperature = e.Temperature.Value;
        }

        void CheckboxHeaterInfo_UnChecked(object sender, EventArgs e)
        {
            this._controller.TurnHeaterInfoOff();
        }

        void CheckboxHeaterInfo_Checked(object sender, EventArgs e)
        {
            this._controller.TurnOnTemperaturePolling(2000);
        }

        void buttonSetTemp_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Only an empty field is skipped. Any other text goes straight to the conversion.
            if(this._textboxSetTemp.Value == string.Empty)
                return; // no error handling, just a sample user interface
            OzTemperature t = new OzTemperature(OzCommonStrings.ToDoubleInvariant(this._textboxSetTemp.Value));
            this._controller.SetTemperature(t, true);
        }

        OzGPC_Thermostat CreateThermostat(string name)
        {
            OzGPC_Thermostat thermostat = new OzGPC_Thermostat(0, 300, 0);
            thermostat.OnTemperatureChanged += _myThermostat_OnTemperatureChanged;
            thermostat.UserCanChange = true;
            // Must exist before displayList runs, because that places the label under the dial and
            // TempretaureSet later rewrites it.
            this._lbDesiredTemp = new OzGPC_Label("Set: 0", "12px");
            this._lbDesiredTemp.CSS.Box.Margin = "0px auto 0px auto";
            this._lbDesiredTemp.CSSUpdate();
            thermostat.BottomItem = this.displayList(name);
            thermostat.Scale = 0.8;
            return thermostat;
        }

        OzGPC displayList(string name)
        {
            OzGPC_Label lbName = new OzGPC_Label(name);
            OzGPC_List list = new OzGPC_List();
            list.CSS.Box.Position = BoxPosition.Absolute;
            list.CSS.Box.Left = "-15px";
            list.CSSUpdate();
            list.AddItems(lbName, this._lbDesiredTemp);

            return list;
        }

        /// <summary>
        /// A turn of the dial sends the value as Celsius to the controller and updates the label at
        /// once. If OnTemperatureSet reports the same value back, TempretaureSet returns early on
        /// the equal text.
        /// </summary>
        void _myThermostat_OnTemperatureChanged(object sender, ThermostatEventArgs e)
        {
            this._controller.SetTemperature(OzTemperature.Celsius(e.Temperature), true);
            this.TempretaureSet(OzTemperature.Celsius(e.Temperature));
        }

        void TempretaureSet(OzTemperature temp)
        {
            // Rounds to a whole number with Math.Round's default midpoint-to-even rule: 24.6 gives
            // "Set: 25", 24.5 gives "Set: 24".
            string text = "Set: " + Math.Round(temp.Value, 0).ToString();
            // Unchanged text skips both refreshes and leaves the switch alone.
            if (this._lbDesiredTemp.Text == text)
            {
                return;
            }
            this._lbDesiredTemp.Text = text;
            this._lbDesiredTemp.Refresh();
            // Any new set temperature also shows the switch as on. Only the control is updated
            // here, not the controller.
            this._checkboxHeaterInfo.IsChecked = true;
            this._checkboxHeaterInfo.Refresh();
        }

        public override void Dispose()
        {
            // Unlocked fast exit, then a second check under the lock so that concurrent calls
            // release everything only once.
            if (this.IsDisposed)
            {
                return;
            }
            lock (this.SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }
                if (this._controller != null)
                {
                    // Detached first so a later controller event cannot reach controls that are
                    // about to be disposed.
                    this._controller.OnHeaterInfoReceived -= TemperatureController_OnHeaterInfoReceived;
                    this._controller.OnTemperatureSet -= TemperatureController_OnTemperatureSet;
                }

                if (this._myThermostat != null)
                {
                    this._myThermostat.OnTemperatureChanged -= this._myThermostat_OnTemperatureChanged;
                    this._myThermostat.Dispose();
                    this._myThermostat = null;
                }

                if (this._buttonSetTemp != null)
                {
                    if (this._buttonSetTemp.JS != null)
                    {
                        this._buttonSetTemp.JS.OnClick -= buttonSetTemp_OnClick;
                    }
                    this._buttonSetTemp.Dispose();
                    this._buttonSetTemp = null;
                }

                if (this._checkboxHeaterInfo != null)
                {
                    this._checkboxHeaterInfo.OnSwitchOn -= this.CheckboxHeaterInfo_Checked;
                    this._checkboxHeaterInfo.OnSwitchOff -= this.CheckboxHeaterInfo_UnChecked;
                    if (this._checkboxHeaterInfo.JS != null)
                    {
                        this._checkboxHeaterInfo.JS.OnClick -= buttonSetTemp_OnClick;
                    }
                    this._checkboxHeaterInfo.Dispose();
                    this._checkboxHeaterInfo = null;
                }

                if (this._lbDesiredTemp != null)
                {
                    this._lbDesiredTemp.Dispose();
                    this._lbDesiredTemp = null;
                }

                if (this._textboxSetTemp != null)
                {
                    this._textboxSetTemp.Dispose();
                    this._textboxSetTemp = null;
                }

                // The base is disposed last, after this class has released its own controls.
                base.Dispose();
            }
        }
    }
}
