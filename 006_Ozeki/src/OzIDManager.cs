/*
 * Virtual serial device that tracks the other devices on the same device manager by position and
 * sends getid, setid and clearid commands about them. Positions are learned from the device
 * manager's connect event and kept in Devices. Each command method checks the position there and
 * queues a line-protocol command. Responses come back through DoDataReceived, which parses pos and
 * devid, marks the device ready and dispatches to the matching response method. Set and clear
 * responses update the stored device's ID, and all three responses raise OnIdResponseReceived,
 * which the test panel listens to along with OnDeviceConnected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("OzIDManager.svg")]
    [OzA_NiceTypeName("ID Manager")]
    [OzA_Description(@"ID Manager is not a physical electronic device. It is a virtual device controlling ID-s of other devices.
                        Every device has a position in the ID manager by knowing the position you can find out the device ID.
                        You are capable to control any device, for example motors or sensors by simply providing their device ID.
                        You can also rewrite ID-s and delete existing devices. You can add devices by plugging them to the microcontroller and
                        building them into the main programcode. When restarting the microcontroller all deleted device will return with
                        a new ID.",
                                Description100 = "It manages the ID of every device connected to the microcontroller. You can ad, modify or delete device IDs"
                    )]
    [DataContract(Name = "OzIDManager", Namespace = "Ozeki")]
    public class OzIDManager : OzC_DeviceSerial, IOzHelp
    {
        public const string IDManager_icon = "OzIDManager.svg";
        #region Constructor
        public override void initWithDeviceManager()
        {
            // For a port whose nice name is COM3, the device is named COM3_IDManager.
            Name = DeviceManager.PortNameNice + "_IDManager";
        }
        #endregion

        #region GPC

        protected override OzGPC_Device InitGUI()
        {
            // Returns a new panel on each call; the panel subscribes to this device's events in
            // its constructor.
            return new OzGPC_OzIDManager(this);
        }

        #endregion

        #region Device properties

        /// <summary>
        /// Keyed by the position each device reports. Only the connect handler writes to it, and it
        /// keeps the first device for any position. Null until init runs.
        /// </summary>
        public ConcurrentDictionary<int, OzC_DeviceSerial> Devices { get; private set; }

        #endregion

        #region Initializers

        public override OzVisibility GetVisiblity()
        {
            return OzVisibility.Hidden;
        }

        protected override void init()
        {
            base.init();
            // The dictionary is created before the subscription so the handler never sees a null
            // Devices. Without a DeviceManager no positions are learned, and every command method
            // returns early.
            Devices = new ConcurrentDictionary<int, OzC_DeviceSerial>();
            if (DeviceManager != null)
                DeviceManager.OnDeviceConnected += DeviceManager_OnDeviceConnected;
        }

        protected override void CreateDefaultConfig()
        {
            // Installs an OzIDManagerConfig as this device's default configuration.
            Config = new OzIDManagerConfig();
        }
        #endregion

        #region Data receiving

        private void DeviceManager_OnDeviceConnected(object sender, DeviceEventArgs e)
        {
            // Only devices behind this device's own manager are recorded; devices of any other
            // manager are ignored.
            if (e.DeviceHandler.DeviceManager == DeviceManager)
            {
                // TryAdd fails when the position is already taken, so a second device reporting
                // the same position is dropped and no connect event is raised for it.
                if (Devices.TryAdd(e.DeviceHandler.DevicePosition, e.DeviceHandler))
                {
                    CallOnDeviceConnected();
                }
            }
        }

        /// <summary>
        /// Returns true for the three known responses and false for an unknown command or any
        /// exception, and logs both of those cases.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                int position = 0;
                String devId = String.Empty;

                // A missing or unparsable pos leaves position at 0, because TryParse writes 0 on
                // failure; for example, pos=x gives 0 and pos=3 gives 3. A missing devid leaves
                // devId empty.
                if (d.Parameters.ContainsKey("pos"))
                {
                    int.TryParse(d.Parameters["pos"], out position);
                }
                if (d.Parameters.ContainsKey("devid"))
                {
                    devId = d.Parameters["devid"];
                }

                // Dispatch is by the command field. Each known response returns true even when its
                // position is not in Devices.
                switch (d.Command)
                {
                    case "getid_resp":
                        {
                            // Each of the three responses marks the device ready before the
                            // response is handled.
                            CallOnDeviceReady();

                            GetIDRespReceived(position, devId);

                            return true;
                        }
                    case "setid_resp":
                        {
                            CallOnDeviceReady();

                            SetIDRespReceived(position, devId);

                        } return true;
                    case "clearid_resp":
                        {
                            CallOnDeviceReady();

                            ClearIDRespReceived(position, devId);

                        } return true;
                    default:
                        {
                            OzLogger.Log(OzHW.LogSource, LogLevel.Error, $"IDManager has sent an invalid command. Command: {d.Command}");
                            return false;
                        }
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, $"Error occurred during data switching. Command: {d.Command} {ex.Message}");
                return false;
            }
        }
        #endregion

        #region Welcome

        /// <summary>
        /// The attributes document the welcome message; the behaviour is that of the base handler.
        /// </summary>
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzIDManager")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyIDmanager")]
        [OzA_DeviceParameter_T]
        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome(@"The welcome message is the first event the device sends
                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=qwertz&type=OzIDManager&pos=1&MyIDmanager&t=2")]
        public override bool OnWelcome(OzPDULineProtocol d)
        {
            return base.OnWelcome(d);
        }

        #endregion

        #region Get Id

        /// <summary>
        /// Get device ID by device position
        /// </summary>
        /// <param name="deviceNumber">device position</param>

        [OzA_CommandName("Get ID command")]
        [OzA_CommandInfo("With this command you can get the ID of a device on a given position.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=getid&pos=1&t=0&id=ah35q1")]
        [OzA_DeviceParameter_C("getid")]
        [OzA_DeviceParameter(Parameter = "pos", Type = "Byte", Value = "0-255", Functionality = "This is the position of the searched device inside the ID manager.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void GetId(int deviceNumber)
        {
            // A position not learned through the connect event is dropped without sending anything
            // or reporting an error.
            if (!Devices.ContainsKey(deviceNumber))
                return;

            // For position 1 this queues a command with c=getid and pos=1, the fields shown in the
            // example above.
            OzPDULineProtocol command = new OzPDULineProtocol();
            command.Command = "getid";
            command.Parameters.Add("pos", deviceNumber.ToString());

            AppendToCommandQ(command);
        }

        /// <summary>
        /// Get device ID by managed device
        /// </summary>
        /// <param name="device">Device managed by IDmanager</param>
        public void GetId(OzC_DeviceSerial device)
        {
            // The Contains check guarantees that the lookup below finds a key, so the default key
            // 0 is never used for an unknown device. If one device sits at several positions, the
            // first match in enumeration order wins.
            if (Devices.Values.Contains(device))
            {
                int deviceNumber = Devices.FirstOrDefault(x => x.Value == device).Key;
                GetId(deviceNumber);
            }
        }

        /// <summary>
        /// Response to GetId() command
        /// </summary>
        /// <param name="pos">Position of device</param>
        /// <param name="id">ID of device on position(pos)</param>

        [OzA_CommandName("Response to get ID command")]
        [OzA_Example("c=getid_resp&pos=1&devid=qwertz&id=ah35q1&t=0")]
        [OzA_DeviceParameter_C("getid_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "pos", Type = "Byte", Value = "0-255", Functionality = "This is the position of the searched device inside the ID manager.")]
        [OzA_DeviceParameter(Parameter = "devid", Type = "String", Value = "6 characters", Functionality = "This is the ID of the searched device inside the ID manager.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void GetIDRespReceived(int pos, String id)
        {
            // Unlike the set and clear responses, this leaves Devices untouched and only reports
            // the ID.
            CallOnIdResponseReceived(pos, id);
        }

        #endregion

        #region Set Id

        /// <summary>
        /// Set new ID on device position
        /// </summary>
        /// <param name="deviceNumber">Position of device</param>
        /// <param name="deviceId">New ID on position(deviceNumber)</param>

        [OzA_CommandName("Set ID command")]
        [OzA_CommandInfo("With this command you can add or rewrite the ID of a device on a given position.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setid&pos=1&devid=jz6o32&t=1&id=ah35q1")]
        [OzA_DeviceParameter_C("setid")]
        [OzA_DeviceParameter(Parameter = "pos", Type = "Byte", Value = "0-255", Functionality = "This is the position of the searched device inside the ID manager.")]
        [OzA_DeviceParameter(Parameter = "devid", Type = "String", Value = "6 characters", Functionality = "The device will get this new ID.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        
        public void SetId(int deviceNumber, string deviceId)
        {
            // Same position check as GetId. For SetId(1, "jz6o32") the queued command carries
            // c=setid, pos=1 and devid=jz6o32. The local ID changes only when setid_resp arrives.
            if (!Devices.ContainsKey(deviceNumber))
                return;

            OzPDULineProtocol command = new OzPDULineProtocol();
            command.Command = "setid";
            command.Parameters.Add("pos", deviceNumber.ToString());
            command.Parameters.Add("devid", deviceId);

            AppendToCommandQ(command);
        }

        /// <summary>
        /// Set new ID of managed device
        /// </summary>
        /// <param name="device">managed device</param>
        /// <param name="deviceId">New ID of device</param>
        public void SetId(OzC_DeviceSerial device, string deviceId)
        {
            if (Devices.Values.Contains(device))
            {
                // Same lookup rule as the GetId overload.
                int deviceNumber = Devices.FirstOrDefault(x => x.Value == device).Key;
                SetId(deviceNumber, deviceId);
            }
        }

        /// <summary>
        /// Response to SetId command
        /// </summary>
        /// <param name="pos">Position of device</param>
        /// <param name="id">ID of device on position(pos)</param>

        [OzA_CommandName("Response to set ID command")]
        [OzA_Example("c=setid_resp&pos=1&devid=jz6o32&id=ah35q1&t=1")]
        [OzA_DeviceParameter_C("setid_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "pos", Type = "Byte", Value = "0-255", Functionality = "This is the position of the searched device inside the ID manager.")]
        [OzA_DeviceParameter(Parameter = "devid", Type = "String", Value = "6 characters", Functionality = "This is the ID of the searched device inside the ID manager.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetIDRespReceived(int pos, String id)
        {
            // The stored device takes the reported ID only if its position is known. The event is
            // raised either way, so listeners also see responses for unknown positions.
            if (Devices.ContainsKey(pos))
            {
                Devices[pos].ID = id;
            }
            CallOnIdResponseReceived(pos, id);
        }

        #endregion

        #region Clear Id

        /// <summary>
        /// Set device ID as ""
        /// </summary>
        /// <param name="deviceNumber">Position of device</param>

        [OzA_CommandName("Clear ID command")]
        [OzA_CommandInfo("With this command you can delete the ID from a given position. A new ID will be generated if arduino restarted.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=clearid&pos=2&t=2&id=sf6z34")]
        [OzA_DeviceParameter_C("clearid")]
        [OzA_DeviceParameter(Parameter = "pos", Type = "Byte", Value = "0-255", Functionality = "This is the position of the searched device inside the ID manager.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ClearId(int deviceNumber)
        {
            // Same position check as GetId; only pos is sent.
            if (!Devices.ContainsKey(deviceNumber))
                return;

            OzPDULineProtocol command = new OzPDULineProtocol();
            command.Command = "clearid";
            command.Parameters.Add("pos", deviceNumber.ToString());

            AppendToCommandQ(command);
        }

        /// <summary>
        /// Set managed device ID as ""
        /// </summary>
        /// <param name="device">Managed device</param>
        public void ClearId(OzC_DeviceSerial device)
        {
            if (Devices.Values.Contains(device))
            {
                int deviceNumber = Devices.FirstOrDefault(x => x.Value == device).Key;
                ClearId(deviceNumber);
            }
        }

        /// <summary>
        /// Response to ClearId() command
        /// </summary>
        /// <param name="pos">Position of device</param>
        /// <param name="id">ID of device on position(pos)</param>

        [OzA_CommandName("Response to clear ID command")]
        [OzA_Example("c=clearid_resp&pos=2&id=sf6z34&t=2")]
        [OzA_DeviceParameter_C("clearid_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "pos", Type = "Byte", Value = "0-255", Functionality = "This is the position of the searched device inside the ID manager.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ClearIDRespReceived(int pos, String id)
        {
            // The clear response example carries no devid, and in that case DoDataReceived passes
            // String.Empty, which becomes the stored ID.
            if (Devices.ContainsKey(pos))
            {
                Devices[pos].ID = id;
            }
            CallOnIdResponseReceived(pos, id);
        }
        #endregion

        #region Dispose

        protected override void SafeDispose()
        {
            // Removes the subscription made in init so the device manager no longer calls into
            // this disposed device.
            if (DeviceManager != null)
                DeviceManager.OnDeviceConnected -= DeviceManager_OnDeviceConnected;
            base.SafeDispose();
        }

        #endregion

        #region Events

        /// <summary>
        /// Response event for ID commands
        /// </summary>
        public event EventHandler<IdResponseEventArgs> OnIdResponseReceived;

        /// <summary>
        /// Device connected event
        /// </summary>
        public event EventHandler<EventArgs> OnDeviceConnected;

        /// <summary>
        /// OnIdResponseReceived event invoker
        /// </summary>
        /// <param name="deviceNumber">Position of device</param>
        /// <param name="id">ID of device on position(deviceNumber)</param>
        private void CallOnIdResponseReceived(int deviceNumber, string id)
        {
            // The callback passed to Raise logs an exception's message at error level.
            OnIdResponseReceived.Raise(this, new IdResponseEventArgs(deviceNumber, id),
                exception => OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during OnIdResponseReceived event. Message: " + exception.Message));
        }

        /// <summary>
        /// OnDeviceConnected event invoker
        /// </summary>
        private void CallOnDeviceConnected()
        {
            // Raised only after a new position was added to Devices.
            OnDeviceConnected.Raise(this, new EventArgs(),
                exception => OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during OnDeviceConnected event. Message: " + exception.Message));
        }
        #endregion

        #region Help & Test
        public override OzGPC GetHelpGPC()
        {
            // Device is set before Init so that the help panel is built for this instance.
            OzIDManager_Help help = new OzIDManager_Help()
            {
                Device = this,
            };

            help.Init();

            return help;
        }

        public override OzGPC GetTestGPC()
        {
            // Builds the same panel as InitGUI, a new one on each call.
            return new OzGPC_OzIDManager(this);
        }
        #endregion
    }
}
