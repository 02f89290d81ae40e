/*
 * Answers each "rotarychange" PDU with a "rotarychange_resp" that gets t, id, button, left and
 * right through TryAddParameter; while Resp is still null it sends nothing.
 */
using System.IO.Ports;
using Ozeki;

namespace Ozeki
{
    public class OzRotaryControllerEmulator : DeviceEmulator
    {
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            Pdu = pdu;
            if (pdu.Command == "rotarychange")
            {
                Resp = OzPDULineProtocol.CreatePDU("rotarychange_resp");
            }
            if ( Resp == null ) { return; }
            TryAddParameter("t");
            TryAddParameter("id");
            TryAddParameter("button");
            TryAddParameter("left");
            TryAddParameter("right");

            SendPDU(Resp);
        }
        
    }
}
