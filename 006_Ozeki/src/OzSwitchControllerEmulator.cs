/*
 * Emulates a switch device: for a setswitch command it creates a setswitch_resp, adds the t, id,
 * state and pwm parameters through TryAddParameter, and sends it. Nothing is sent while Resp is
 * null.
 */
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// SwitchController responds to setswitch commands.
    /// </summary>
    public class OzSwitchControllerEmulator : DeviceEmulator
    {
        /// <inheritdoc />
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            Pdu = pdu;

            if (pdu.Command == "setswitch")
                Resp = OzPDULineProtocol.CreatePDU("setswitch_resp");

            if (Resp == null)
                return;

            TryAddParameter("t");
            TryAddParameter("id");
            TryAddParameter("state");
            TryAddParameter("pwm");

            SendPDU(Resp);
        }

    }
}
