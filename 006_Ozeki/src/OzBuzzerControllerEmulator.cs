/*
 * Emulates a buzzer by answering a setbuzz PDU with a setbuzz_resp PDU that carries the request's
 * id, freq, length and t parameters.
 */
namespace Ozeki
{
    public class OzBuzzerControllerEmulator : DeviceEmulator
    {

        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            // Stores the incoming PDU in Pdu before any response is built.
            Pdu = pdu;

            if (pdu.Command == "setbuzz")
            {
                Resp = OzPDULineProtocol.CreatePDU("setbuzz_resp");
            }

            // Without a response PDU there is nothing to send, so the method returns.
            if (Resp == null)
            {
                return;
            }

            //Add parameters
            TryAddParameter("id");
            TryAddParameter("freq");
            TryAddParameter("length");
            TryAddParameter("t");
            SendPDU(Resp);
        }
    }
}
