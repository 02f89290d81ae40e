namespace Ozeki.VoIP
{
    // Interface for a logger used with SIPPhone call features (SIP calls, media creation, etc).
    public interface ICallLogger
    {
        /// <summary>
        /// Writes one log entry.
        /// </summary>
        void LogWrite(LogEventArgs args);
    }
}
