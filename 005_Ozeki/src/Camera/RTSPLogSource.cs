/*
 * Registers a fixed table of log message templates with the shared LogManager. Each entry pairs a
 * numeric code with a log level and a text, and the entries are grouped by the component the text
 * names: the client itself, keep-alive requests, media channels, the state handler and the
 * transport layer. A static flag makes the call idempotent: the first call registers every entry,
 * and later calls return at once.
 */
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.Camera
{
    /// <summary>
    /// <para>Contains LogMessage codes with their log-levels for the Ozeki.Camera namespace. Log codes will be registered to the <see cref="LogManager"/> when the user calls the <see cref="RegisterLogCodes"/> method.</para>
    /// </summary>
    public static class RTSPLogSource
    {
        /// <summary>
        /// Becomes true only after the last registration has run, so if a registration throws, the
        /// flag stays false and the next call runs the whole table again from its start.
        /// </summary>
        private static bool registered;

        /// <summary>
        /// This method registers the log source and its log messages for the supported RTSP log codes.
        /// </summary>
        public static void RegisterLogCodes()
        {
            // Later calls leave here, so codes are not registered a second time.
            if (registered)
            {
                return;
            }
            // Client lifecycle entries: creation and the completed connect and disconnect steps
            // are Information, while the in-progress connecting and disconnecting steps are
            // Debugging.
            LogManager.RegisterLogMessage(LogLevel.Information, 100000, "RTSP Client has been created.");

            LogManager.RegisterLogMessage(LogLevel.Debugging, 100002, "RTSP Client is connecting.");
            LogManager.RegisterLogMessage(LogLevel.Debugging, 100004, "RTSP Client is disconnecting.");

            LogManager.RegisterLogMessage(LogLevel.Information, 100006, "RTSP Client has been connected.");
            LogManager.RegisterLogMessage(LogLevel.Information, 100008, "RTSP Client has been disconnected.");

            // Keep-alive entries use Trace, the same level as the Content-Base and Session change
            // entries further down.
            LogManager.RegisterLogMessage(LogLevel.Trace, 101000, "Get parameter has been sent to keep alive the connection.");

            LogManager.RegisterLogMessage(LogLevel.Debugging, 102000, "MediaChannel handler has been created.");
            LogManager.RegisterLogMessage(LogLevel.Debugging, 102002, "MediaChannel is being created.");
            LogManager.RegisterLogMessage(LogLevel.Information, 102004, "MediaChannel has been created.");
            // Failure entries here and in the groups below use Error, while an unsupported codec,
            // missing data and an unhandled response use Warning.
            LogManager.RegisterLogMessage(LogLevel.Error, 102005, "MediaChannel could not be created.");

            LogManager.RegisterLogMessage(LogLevel.Debugging, 102006, "MediaChannel is connecting to remote host");
            LogManager.RegisterLogMessage(LogLevel.Information, 102007, "MediaChannel has been connected to remote host.");
            LogManager.RegisterLogMessage(LogLevel.Debugging, 102010, "MediaChannel codecs are being set.");
            // Templates with {0} or {1} placeholders need that many format arguments when a
            // message is logged with the code; this one needs one, and 102023 below needs two.
            LogManager.RegisterLogMessage(LogLevel.Information, 102020, "MediaChannel {0} codecs has been set.");

            LogManager.RegisterLogMessage(LogLevel.Information, 102022, "SDP {0} codec is OK.");
            LogManager.RegisterLogMessage(LogLevel.Warning, 102023, "SDP {0} codec: {1} is not supported");

            LogManager.RegisterLogMessage(LogLevel.Debugging, 102030, "MediaChannel Media Strategy is being created.");
            LogManager.RegisterLogMessage(LogLevel.Information, 102032, "MediaChannel Media Strategy has been created and set.");

            LogManager.RegisterLogMessage(LogLevel.Debugging, 102040, "MediaChannel TCP Transport is being created.");
            LogManager.RegisterLogMessage(LogLevel.Information, 102042, "MediaChannel TCP {0} channel has been created.");

            LogManager.RegisterLogMessage(LogLevel.Debugging, 102100, "MediaChannel RTP timeout checking has been started.");
            LogManager.RegisterLogMessage(LogLevel.Debugging, 102102, "MediaChannel RTP timeout checking has been stopped.");
            // Per its text, the single argument is a number of seconds without received data.
            LogManager.RegisterLogMessage(LogLevel.Warning, 102105, "MediaChannal couldn't receive data for at least: {0} seconds.");

            LogManager.RegisterLogMessage(LogLevel.Debugging, 104000, "StateHandler has been created.");
            LogManager.RegisterLogMessage(LogLevel.Error, 104003, "StateHandler error occurred: {0}.");

            // The argument fills in the new state in the message text.
            LogManager.RegisterLogMessage(LogLevel.Information, 104010, "StateHandler's state has been changed: {0}.");

            LogManager.RegisterLogMessage(LogLevel.Information, 104020, "StateHandler is handling response to request: {0}.");
            LogManager.RegisterLogMessage(LogLevel.Warning, 104021, "StateHandler could not handle the response: {0}.");
            LogManager.RegisterLogMessage(LogLevel.Information, 104030, "StateHandler is handling response with state: {0}.");
            // Per the text, the argument is a count of consecutive failed authentications.
            LogManager.RegisterLogMessage(LogLevel.Error, 104035, "StateHandler could not authenticate for {0} times in a row.");

            LogManager.RegisterLogMessage(LogLevel.Trace, 104050, "StateHandler's Content-Base has been changed to: {0}.");
            LogManager.RegisterLogMessage(LogLevel.Trace, 104054, "StateHandler's Session has been changed to: {0}.");
            // Debugging rather than Trace, unlike the two change entries above it.
            LogManager.RegisterLogMessage(LogLevel.Debugging, 104060, "StateHandler's Session's timeout has been reached: {0}.");
            LogManager.RegisterLogMessage(LogLevel.Debugging, 104070, "StateHandler has requested TearDown.");

            LogManager.RegisterLogMessage(LogLevel.Information, 104080, "StateHandler has started streaming.");

            LogManager.RegisterLogMessage(LogLevel.Debugging, 105000, "TransportLayer has been created.");
            LogManager.RegisterLogMessage(LogLevel.Debugging, 105010, "TransportLayer is connecting.");
            // The resolve, connect and create entries take two arguments each, shown either side
            // of a colon or around "as" in the text.
            LogManager.RegisterLogMessage(LogLevel.Debugging, 105014, "TransportLayer is resolving remote endpoint for: {0}:{1}.");
            LogManager.RegisterLogMessage(LogLevel.Information, 105016, "TransportLayer has resolved the remote endpoint for: {0}:{1}.");
            LogManager.RegisterLogMessage(LogLevel.Error, 105017, "TransportLayer could not resolve remote endpoint for: {0}:{1}.");

            LogManager.RegisterLogMessage(LogLevel.Debugging, 105050, "TransportLayer's Transport is being created: {0} as {1}.");
            LogManager.RegisterLogMessage(LogLevel.Information, 105052, "TransportLayer's Transport has been created: {0} as {1}.");
            LogManager.RegisterLogMessage(LogLevel.Error, 105053, "TransportLayer's Transport could not been created: {0} as {1}.");

            LogManager.RegisterLogMessage(LogLevel.Debugging, 105054, "TransportLayer's Transport is connecting to {0}:{1}.");
            LogManager.RegisterLogMessage(LogLevel.Information, 105056, "TransportLayer's Transport has connected to {0}:{1}.");
            LogManager.RegisterLogMessage(LogLevel.Error, 105057, "TransportLayer's Transport could not connect to {0}:{1}.");

            LogManager.RegisterLogMessage(LogLevel.Information, 105096, "TransportLayer has connected.");
            // Unlike 105096, the failure entry carries one argument in its text.
            LogManager.RegisterLogMessage(LogLevel.Error, 105097, "TransportLayer could not connect: {0}.");

            LogManager.RegisterLogMessage(LogLevel.Debugging, 105100, "TransportLayer is closing.");
            LogManager.RegisterLogMessage(LogLevel.Information, 105101, "TransportLayer has been closed.");

            // Set only after every entry above has been registered, so a true flag means the whole
            // table has been registered.
            registered = true;
        }
    }
}
