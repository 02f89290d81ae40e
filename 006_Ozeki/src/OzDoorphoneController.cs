/*
 * Takes doorphone events arriving on the serial line. The four known commands are reported as
 * handled with true, and any other command as not handled with false. Only onbutton with state
 * "on" produces output, an info log entry.
 */
namespace Ozeki
{
    public class OzDoorphoneController : OzC_DeviceSerial
    {
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            switch (d.Command)
            {
                case "oncard":
                    {
                        // The key check keeps a message without a state parameter from failing on
                        // the indexer; such a message still returns true.
                        if (d.Parameters.ContainsKey("state"))
                        {
                            bool state = d.Parameters["state"] == "on";
                        }
                    }
                    return true;
                case "onbutton":
                    {
                        // The log is written only when state is exactly "on", so "ON" or "off"
                        // pass silently.
                        if (d.Parameters.ContainsKey("state"))
                        {
                            if (d.Parameters["state"] == "on")
                                OzLogger.Log(OzHW.LogSource, LogLevel.Info, "Button pressed. Calling notification URL.");
                        }
                    }
                    return true;
                case "oncarddata":
                    return true;
                case "oncardswipe":
                    return true;
                default:
                    return false;
            }
        }
    }
}
