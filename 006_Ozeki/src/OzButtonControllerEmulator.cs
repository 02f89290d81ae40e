namespace Ozeki
{
    /// <summary>
    /// Emulator that answers "buttonstatechange" with "buttonstatechange_resp", copying t, id and
    /// state when present.
    /// </summary>
    public class OzButtonControllerEmulator : DeviceEmulator
    {
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            Pdu = pdu;

            if (pdu.Command == "buttonstatechange")
                Resp = OzPDULineProtocol.CreatePDU("buttonstatechange_resp");

            if (Resp == null) return;

            TryAddParameter("t");
            TryAddParameter("id");
            TryAddParameter("state");

            SendPDU(Resp);
        }
    }
}
