using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// Emulates an ID manager that keys its emulated devices by ID and answers getid, setid, clearid
    /// and linksetup requests.
    /// </summary>
    public class OzIDManagerEmulator : DeviceEmulator
    {
        #region Properties

        public Dictionary<string, DeviceEmulator> VirtualDevices { get; set; }

        #endregion

        #region Constructors

        private void Init()
        {
            VirtualDevices = new Dictionary<string, DeviceEmulator>();
        }

        public OzIDManagerEmulator() 
        {
            Init();
        }

        public OzIDManagerEmulator(DeviceEmulator a)
        {
            Init();
            VirtualDevices.Add(a.DeviceID, a);
        }

        public OzIDManagerEmulator(List<DeviceEmulator> list)
        {
            Init();
            foreach (var device in list)
            {
                // Each device must be an OzIDItem or the cast throws. A repeated ID throws from
                // Dictionary.Add.
                VirtualDevices.Add(((OzIDItem)device).ID, device);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Connecting a device emulator to the ID Manager.
        /// </summary>
        /// <param name="a"></param>
        public void ConnectToIDManager(DeviceEmulator a)
        {
            // A null ID is skipped because a dictionary key cannot be null. A duplicate ID makes
            // Add throw.
            if (((OzIDItem)a).ID != null)
            {
                VirtualDevices.Add(((OzIDItem)a).ID, a);
                // Unlike Add(List), this also attaches the device to the manager's serial port.
                VirtualDevices[((OzIDItem)a).ID].ConnectToVirtualSerialPort(this.VirtualSerialPort);
            }
        }

        /// <summary>
        /// Connect a list of device emulators to the ID Manager. 
        /// </summary>
        /// <param name="a">List of device emulators</param>
        public void Add(List<DeviceEmulator> a)
        {
            foreach (var device in a)
            {
                VirtualDevices.Add(((OzIDItem)device).ID, device);
            }
        }

        /// <summary>
        /// This method processes the request PDU and sends a response
        /// </summary>
        /// <param name="pdu"></param>
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            // Commands other than these four get no reply.
            switch (pdu.Command)
            {
                case "getid":
                    if (int.Parse(pdu.Parameters["pos"]) < VirtualDevices.Count)
                        GetID_Response(pdu);
                    else
                        OzLogger.Log(OzHW.LogSource, LogLevel.Error, "invalid value");
                    break;
                case "setid":
                    if (int.Parse(pdu.Parameters["pos"]) < VirtualDevices.Count)
                        SetID_Response(pdu);
                    else
                        OzLogger.Log(OzHW.LogSource, LogLevel.Error, "invalid value");
                    break;
                case "clearid":
                case "linksetup":
                    OzPDULineProtocol e = new OzPDULineProtocol();
                    e.Command = pdu.Command + "_resp";
                    // The clear ID and link setup replies echo the request's parameters back as they are.
                    e.Parameters = pdu.Parameters;
                    SendPDU(e);
                    break;
            }

        }
        /// <summary>
        /// This method generates a PDU according to the received PDU from the ID Manager Driver.
        /// </summary>
        /// <param name="pdu"></param>
        private void GetID_Response(OzPDULineProtocol pdu)
        {
            int pos = int.Parse(pdu.Parameters["pos"]); // Position
            OzPDULineProtocol outPDU = new OzPDULineProtocol
            {
                Command = "getid_resp"
            };
            outPDU.Parameters.Add("pos", pdu.Parameters["pos"]);
            // Positions are counted in the dictionary's key enumeration order, so "devid" is the
            // key found at index pos.
            outPDU.Parameters.Add("devid", VirtualDevices.Keys.ElementAt(pos)); // Sending back virtual device's DeviceID
            outPDU.Parameters.Add("id", pdu.Parameters["id"]);
            outPDU.Parameters.Add("t", pdu.Parameters["t"]);
            SendPDU(outPDU);
        }

        private void SetID_Response(OzPDULineProtocol pdu)
        {
            // Renames a device by rebuilding the collection with the new key in the old key's place,
            // so every device keeps its position (the key order). If the new devid is already
            // another key, ToDictionary throws and nothing is changed.
            string keyOfTheDeviceToChange = VirtualDevices.Keys.ElementAt(int.Parse(pdu.Parameters["pos"]));
            VirtualDevices = VirtualDevices.ToDictionary(d => d.Key == keyOfTheDeviceToChange ? pdu.Parameters["devid"] : d.Key, d => d.Value); // Changes the DeviceID in collection to the new DeviceID sent by the ID Manager Driver
            OzPDULineProtocol outPDU = new OzPDULineProtocol
            {
                Command = "setid_resp"
            };
            outPDU.Parameters.Add("pos", pdu.Parameters["pos"]);
            outPDU.Parameters.Add("devid", pdu.Parameters["devid"]);
            outPDU.Parameters.Add("id", pdu.Parameters["id"]);
            outPDU.Parameters.Add("t", pdu.Parameters["t"]);
            SendPDU(outPDU);
        }
        #endregion

        #region Events and Delegates
        protected override void VirtualSerialPort_OnDisconnected(object sender, OzConnEventArgs e)
        {
        }
        #endregion
    }
}
