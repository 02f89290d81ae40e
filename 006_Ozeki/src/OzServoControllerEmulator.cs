/*
 * Emulates a servo board for testing without hardware. On connection it announces six motors, x,
 * y, z, a, b and c, each as a motordetails PDU with min 0 and max 360. After that it answers each
 * go PDU with a go_resp carrying the t and id parameters.
 */
using System.Collections.Generic;
using System.IO.Ports;
using Ozeki;

namespace Ozeki
{
    public class OzServoControllerEmulator : DeviceEmulator
    {
        public OzServoControllerEmulator()
        {
        }
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            Pdu = pdu;
            // Only go gets a reply; no motor angles are simulated.
            if (pdu.Command == "go")
            {
                Resp = OzPDULineProtocol.CreatePDU("go_resp");
            }
            if (Resp == null) { return; }
            TryAddParameter("t");
            TryAddParameter("id");

            SendPDU(Resp);
        }
        
        protected override void VirtualSerialPort_OnConnected(object sender, OzConnEventArgs e)
        {
            // The base handler runs first. These motordetails PDUs carry no angle or t, and
            // OzServoController registers each axis only once, so a reconnect repeats them without
            // duplicating motors; receiving them also drops any pending go on the controller.
            base.VirtualSerialPort_OnConnected(sender, e);
            var dic = new Dictionary<string,string>()
            {
                {"axis","x"},
                {"min","0"},
                {"max","360.0"},
                {"id",ID},
            };
            SendPDU(OzPDULineProtocol.CreatePDU("motordetails", dic));
            dic = new Dictionary<string,string>()
            {
                {"axis","y"},
                {"min","0"},
                {"max","360.0"},
                {"id",ID},
            };
            SendPDU(OzPDULineProtocol.CreatePDU("motordetails", dic));
            dic = new Dictionary<string,string>()
            {
                {"axis","z"},
                {"min","0"},
                {"max","360.0"},
                {"id",ID},
            };
            SendPDU(OzPDULineProtocol.CreatePDU("motordetails", dic));
            dic = new Dictionary<string,string>()
            {
                {"axis","a"},
                {"min","0"},
                {"max","360.0"},
                {"id",ID},
            };
            SendPDU(OzPDULineProtocol.CreatePDU("motordetails", dic));
            dic = new Dictionary<string,string>()
            {
                {"axis","b"},
                {"min","0"},
                {"max","360.0"},
                {"id",ID},
            };
            SendPDU(OzPDULineProtocol.CreatePDU("motordetails", dic));
            dic = new Dictionary<string,string>()
            {
                {"axis","c"},
                {"min","0"},
                {"max","360.0"},
                {"id",ID},
            };
            SendPDU(OzPDULineProtocol.CreatePDU("motordetails", dic));

        }
    }
}
