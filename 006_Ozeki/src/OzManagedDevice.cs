namespace Ozeki
{
    using System;

    /// <summary>
    /// This class presents the managed device's grid on a GUI.
    /// </summary>
    internal class ManagedDeviceGrid : OzGPC_Grid<OzManagedDevice>
    {
        /// <summary>
        /// This method is creating the grid.
        /// </summary>
        /// <param name="dataProvider">It needs to provide the ItemManager for the data.</param>
        public ManagedDeviceGrid(OzItemManager<OzManagedDevice> dataProvider)
            : base(dataProvider, null, null)
        {
        }
    }


    /// <summary>
    /// This class represents a device that is managed with the ID Manager.
    /// </summary>
    public class OzManagedDevice : OzManagedItemWithName
    {
        /// <summary>
        /// This is a constructor for a temporary item.
        /// </summary>
        public OzManagedDevice()
        {
        }

        /// <summary>
        /// This is a constructor for creating a device that is managed by the ID Manager.
        /// </summary>
        /// <param name="deviceNumber">The ID Manager managed number of the device.</param>
        /// <param name="deivceId">The name, id, identical name of the device.</param>
        /// <param name="type">The type of the device. E.g. OZE8.SerialPorts, OzeRelayController, OzPing.</param>
        /// <param name="portNumber">The serial port where the device is connected to.</param>
        public OzManagedDevice(int deviceNumber, string deivceId, string type, string portNumber)
        {
            // DeviceID is set through its property, so construction raises a DeviceID change
            // notification. Number, Type and PortNumber are plain auto-properties that raise none.
            Number = deviceNumber;
            DeviceID =  deivceId;
            Type = type;
            PortNumber = portNumber;
        }

        [OzA_List("Number")]
        public int Number { get; set; }

        private string _deviceID;
        /// <summary>
        /// The name, id, identical name of the device.
        /// </summary>
        [OzA_List("DeviceID")]
        public string DeviceID 
        { 
            get
            {
                return _deviceID;
            }
            set
            {
                _deviceID = value;
                // Notifies after the field is written, so handlers reading DeviceID see the new
                // value. Every assignment notifies, even one that repeats the current value.
                base.CallOnPropertyChanged("DeviceID");
            }
        }

        /// <summary>
        /// The type of the device. E.g. OZE8.SerialPorts, OzeRelayController, OzPing.
        /// </summary>
        [OzA_List("Type")]
        public string Type { get; set; }

        /// <summary>
        /// The serial port where the device is connected to. E.g.: COM1, COM2, ttyS0, ttyUSB0.
        /// </summary>
        [OzA_List("PortNumber")]
        public string PortNumber { get; set; }

        /// <summary>
        /// ID is always Number as text, so Number 7 gives "7". Assigning to it has no effect.
        /// </summary>
        private string ID
        {
            get
            {
                return Number.ToString();
            }
            set
            {
            }
        }
    }
}
