/*
 * Controls a browser through a serial device. NavigateTo queues a 'navto' command with the URL,
 * and the device's 'navto_resp' reply is reported as the device being ready. init turns off
 * synchronized transmit.
 */
using System;

namespace Ozeki
{
    public class OzBrowserController : OzC_DeviceSerial
    {
        protected override void init()
        {
            base.init();
            // Set after base.init, so this value replaces whatever the base set.
            SynchronizedTransmit = false;
        }

        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzBrowserController(this);
        }

        /// <summary>
        /// The URL is added as given, with no null or format check here. The command waits in the
        /// command queue.
        /// </summary>
        public void NavigateTo(string url)
        {
            OzPDULineProtocol pdu = new OzPDULineProtocol() { Command = "navto" };
            pdu.Parameters.Add("url", url);

            this.AppendToCommandQ(pdu);
        }

        /// <summary>
        /// Returns true only for 'navto_resp'. Any other command, or an exception while handling
        /// one, is logged and returns false.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                switch (d.Command)
                {
                    case "navto_resp":

                        CallOnDeviceReady();
                        break;
                    default:
                        OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Controller has sent an invalid command. Command: " + d.Command);
                        return false;
                }

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the full exception object.
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occurred during data switching. Command: " + d.Command + ". " + ex.Message);
                return false;
            }
            return true;
        }

        public override OzGPC GetTestGPC()
        {
            return new OzGPC_OzBrowserController(this);
        }
    }
}
