/*
 * Stands in for the LCD device by answering each known command with a reply whose command is the
 * request's name plus "_resp". The request is stored in Pdu first, then the switch picks the
 * reply. When a reply exists, the parameter names t, id, row, column, word, state, size and value
 * are each passed to TryAddParameter, and the reply goes out through SendPDU.
 */
namespace Ozeki
{
    public class OzLcdControllerEmulator : DeviceEmulator
    {
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            Pdu = pdu;

            // For example, "setblink" is answered with "setblink_resp". Only these ten commands
            // assign Resp here.
            switch (pdu.Command)
            {
                case "write":
                    {
                        Resp = OzPDULineProtocol.CreatePDU("write_resp");
                        break;
                    }
                case "cleardisplay":
                    {
                        Resp = OzPDULineProtocol.CreatePDU("cleardisplay_resp");
                        break;
                    }
                case "returnhome":
                    {
                        Resp = OzPDULineProtocol.CreatePDU("returnhome_resp");
                        break;
                    }
                case "setdisplay":
                    {
                        Resp = OzPDULineProtocol.CreatePDU("setdisplay_resp");
                        break;
                    }
                case "setcursor":
                    {
                        Resp = OzPDULineProtocol.CreatePDU("setcursor_resp");
                        break;
                    }
                case "setblink":
                    {
                        Resp = OzPDULineProtocol.CreatePDU("setblink_resp");
                        break;
                    }
                case "setfontsize":
                    {
                        Resp = OzPDULineProtocol.CreatePDU("setfontsize_resp");
                        break;
                    }
                case "setautoscroll":
                    {
                        Resp = OzPDULineProtocol.CreatePDU("setautoscroll_resp");
                        break;
                    }
                case "setposition":
                    {
                        Resp = OzPDULineProtocol.CreatePDU("setposition_resp");
                        break;
                    }
                case "setbacklight":
                    {
                        Resp = OzPDULineProtocol.CreatePDU("setbacklight_resp");
                        break;
                    }
            }

            // Commands not listed above leave Resp as this method found it, and a reply is sent
            // only when Resp is not null.
            if (Resp != null)
            {
                // The same eight names are tried for every reply, whatever the command.
                TryAddParameter("t");
                TryAddParameter("id");
                TryAddParameter("row");
                TryAddParameter("column");
                TryAddParameter("word");
                TryAddParameter("state");
                TryAddParameter("size");
                TryAddParameter("value");
                SendPDU(Resp);
            }
        }
    }
}
