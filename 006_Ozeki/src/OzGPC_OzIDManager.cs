/*
 * Test panel for the ID manager. It shows the managed devices in a grid and has rows for setting
 * and querying a device's ID by its position number. The constructor subscribes to the manager's
 * connect and ID-response events and copies the devices already known into _deviceList; GetTestGPC
 * later builds the grid from that list. A new connection is added to the list and, once the grid
 * exists, to the grid. ID responses are logged and written into the matching grid row. Button
 * clicks only queue commands on the manager, so the grid changes when the device's response comes
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_OzIDManager : OzGPC_Device
    {
        /// <summary>
        /// Hides the base property with a typed view; the as cast yields null if the base holds a
        /// device of another type.
        /// </summary>
        public new OzIDManager ControlledDevice { get { return base.ControlledDevice as OzIDManager; } protected set { base.ControlledDevice = value; } }

        private OzItemManager<OzManagedDevice> _provider;
        /// <summary>
        /// Snapshot of the manager's devices, extended by the connect handler, so a grid built
        /// later also lists devices that connected after construction.
        /// </summary>
        private List<OzManagedDevice> _deviceList;

        /// <summary>
        /// Null until GetTestGPC runs; the ID response handler and the connect handler both allow
        /// for that.
        /// </summary>
        private ManagedDeviceGrid _grid;

        private OzGPC_TextBox _tbDevNum1;
        private OzGPC_TextBox _tbNewId;
        private OzGPC_Button _btSet;

        private OzGPC_TextBox _tbDevNum2;
        private OzGPC_Button _btGet;

        private OzGPC_TextBox _tbDevNum3;

        public OzGPC_OzIDManager(OzIDManager idManagerInstance)
            : base(idManagerInstance)
        {
            ControlledDevice = idManagerInstance;
            ControlledDevice.OnDeviceConnected += _idManager_DeviceConnected;
            ControlledDevice.OnIdResponseReceived += _idManager_IdResponseReceived;

            _deviceList = new List<OzManagedDevice>();
            List<String> NicePortName = new List<string>();

            if (idManagerInstance.Devices != null)
            {
                foreach (var device in idManagerInstance.Devices)
                {
                    OzManagedDevice managedDevice = new OzManagedDevice(device.Key, device.Value.ID, device.Value.TypeWithName(), device.Value.DeviceManager.PortNameNice);
                    _deviceList.Add(managedDevice);

                    String portName = device.Value.DeviceManager.PortNameNice;
                    if (!NicePortName.Contains(portName))
                    {
                        NicePortName.Add(device.Value.DeviceManager.PortNameNice);
                    }
                }
            }
        }

        private OzGPC listSet()
        {
            // Each call replaces the text box and button fields, so the click handlers read the
            // controls from the most recent GetTestGPC.
            OzGPC_List list = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px"};
            _tbDevNum1 = new OzGPC_TextBox("devnum1", "", "");
            _tbNewId = new OzGPC_TextBox("newid", "", "");
            _btSet = new OzGPC_Button("Set");
            _btSet.JS.OnClick += _btSet_OnClick;

            list.Add<OzGPC_Label>(new OzGPC_Label("Device number: "));
            list.Add(_tbDevNum1, "50px", "auto");
            list.Add(new OzGPC_Label("New ID: "), "70px", "auto");
            list.Add(_tbNewId);
            list.Add(_btSet);

            return list;
        }

        private OzGPC listGet()
        {
            OzGPC_List list = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px"};
            OzGPC_Label label = new OzGPC_Label("Device number: ");
            _tbDevNum2 = new OzGPC_TextBox("devnum2", "", "");
            _btGet = new OzGPC_Button("Get");
            _btGet.JS.OnClick += _btGet_OnClick;

            list.Add(label);
            list.Add(_tbDevNum2, "50px", "auto");
            list.Add(_btGet);

            return list;
        }

        private OzGPC listClear()
        {
            OzGPC_List list = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            OzGPC_Label label = new OzGPC_Label("Device number: ");
            _tbDevNum3 = new OzGPC_TextBox("Device number: ", "", "");

            list.Add(label);
            list.Add(_tbDevNum3, "50px", "auto");

            return list;
        }

        private OzGPC gridDevice()
        {
            _provider = new OzItemManager<OzManagedDevice>();

            _grid = new ManagedDeviceGrid(_provider);

            _grid.Display.HeadVisibility = OzVisibility.Hidden;
            _grid.FilterManager.HideColumns(0);
            _grid.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;

            return _grid;
        }

        public override OzGPC GetTestGPC()
        {
            OzGPC_List list = new OzGPC_List() { ItemDistance = "7px" };

            // gridDevice must run first because it creates _provider and _grid. Items are added
            // before GenerateTable so that the first table already holds the known devices.
            list.Add(gridDevice());
            _provider.Add(_deviceList);
            _grid.GenerateTable(false);
            list.Add(listSet());
            list.Add(listGet());
            list.Add(listClear());

            return list;
        }

        private void _idManager_DeviceConnected(object sender, EventArgs e)
        {
            OzIDManager idManager = (OzIDManager)sender;
            var newDevice = idManager.Devices.Last();
           
            OzManagedDevice managedDevice = new OzManagedDevice(newDevice.Key, newDevice.Value.ID, newDevice.Value.GetType().ToString(), idManager.DeviceManager.PortNameNice);
            // Before GetTestGPC has built the grid, the device is kept only in _deviceList, and
            // the grid loads it from there when it is built.
            _grid?.AddNewRecord(managedDevice, null);

            _deviceList.Add(managedDevice);
        }

        /// <summary>
        /// Every response is logged as an event. Only the first grid row whose Number equals the
        /// position gets the new ID; a position with no row, or no grid yet (GetTestGPC has not
        /// run), changes nothing.
        /// </summary>
        private void _idManager_IdResponseReceived(object sender, IdResponseEventArgs e)
        {
            int deviceNumber = e.DeviceNumber;
            string id = e.Id;
            AppendEvent($"devicenumber: {deviceNumber} id: {id}");
            if (_grid == null)
                return;

            List<OzManagedDevice> devices = _grid.ItemManager.Select().Query().Where(item => item.Number == deviceNumber).ToList();
            if (devices.Count > 0)
            {
                devices[0].DeviceID = id;
            }
        }

        private void _btSet_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // A non-numeric device number stops here and an empty ID stops below, so nothing is
            // sent. For input "2" and "jz6o32" the manager receives SetId(2, "jz6o32"), which
            // itself drops positions it does not know. The grid changes only when the setid
            // response raises OnIdResponseReceived.
            if (!int.TryParse(_tbDevNum1.Value, out int deviceNumber))
            {
                return;
            }
            string id = _tbNewId.Value;
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            ControlledDevice.SetId(deviceNumber, id);
        }

        private void _btGet_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Same parse rule as Set. The ID comes back later through OnIdResponseReceived, not as
            // a return value.
            if (!int.TryParse(_tbDevNum2.Value, out int deviceNumber))
            {
                return;
            }
            ControlledDevice.GetId(deviceNumber);
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;

                // The manager's events are unhooked first, so later connects and responses no
                // longer call into this panel while its grid and controls are being released.
                if (ControlledDevice != null)
                {
                    ControlledDevice.OnDeviceConnected -= _idManager_DeviceConnected;
                    ControlledDevice.OnIdResponseReceived -= _idManager_IdResponseReceived;
                }

                // Each control is released and its field nulled. Controls that were never built
                // because GetTestGPC did not run are still null and are skipped.
                if (_btSet != null)
                {
                    _btSet.JS.OnClick -= _btSet_OnClick;
                    _btSet.Dispose();
                    _btSet = null;
                }

                if (_btGet != null)
                {
                    _btGet.JS.OnClick -= _btGet_OnClick;
                    _btGet.Dispose();
                    _btGet = null;
                }

                if (_tbDevNum1 != null)
                {
                    _tbDevNum1.Dispose();
                    _tbDevNum1 = null;
                }

                if (_tbDevNum2 != null)
                {
                    _tbDevNum2.Dispose();
                    _tbDevNum2 = null;
                }

                if (_tbDevNum3 != null)
                {
                    _tbDevNum3.Dispose();
                    _tbDevNum3 = null;
                }

                if (_grid != null)
                {
                    _grid.Dispose();
                    _grid = null;
                }

                base.Dispose();
            }
        }
    }
}
