using System.Timers;

namespace Ozeki
{
    /// <summary>
    /// This device is made for test purpose. It has the main features of an
    /// OzDCMotorControllerL298N but operates only locally.
    /// </summary>
    public class OzDCMotorControllerL298NEmulator : DeviceEmulator
    {
        #region Receive

        /// <summary>
        /// Received PDUs are ignored, so the emulator never sends responses.
        /// </summary>
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
        }

        #endregion
                
        #region Command responses

        /// <summary>
        /// The base handler is not called, so connecting triggers nothing from here.
        /// </summary>
        protected override void VirtualSerialPort_OnConnected(object sender, OzConnEventArgs e)
        {
        }

        #endregion
    }
}
