namespace Ozeki
{
    /// <summary>
    /// Emulator that answers "enablepullup" and "getstate" with their "_resp", copying t, id and
    /// state when present.
    /// </summary>
    public class OzButtonControllerEmulator : DeviceEmulator
    {
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            Pdu = pdu;

            if (pdu.Command == "enablepullup" || pdu.Command == "getstate")
                Resp = OzPDULineProtocol.CreatePDU(pdu.Command + "_resp");

            if (Resp == null) return;

            TryAddParameter("t");
            TryAddParameter("id");
            TryAddParameter("state");

            SendPDU(Resp);
        }
    }
}
