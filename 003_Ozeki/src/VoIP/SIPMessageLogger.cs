using Ozeki.Common;
using System;
using System.Linq;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Can be used to assign an event handler to watch SIP messages sent or received by the SIP stack.
    /// Call the Start method to begin the logging.
    /// </summary>
    public class SIPMessageLogger
    {
        /// <summary>
        /// Occurs when a SIP message is received by the stack.
        /// The message is available through the EventArgs parameter.
        /// </summary>
        public event EventHandler<VoIPEventArgs<string>> SIPMessageReceived;

        /// <summary>
        /// Occurs when a SIP message is sent by the stack.
        /// The message is available through the EventArgs parameter.
        /// </summary>
        public event EventHandler<VoIPEventArgs<string>> SIPMessageSent;

        /// <summary>
        /// One adapter per instance, created once, so Start and Stop always attach and detach the
        /// same ILogger object.
        /// </summary>
        InternalSIPMessageLogger _logger;

        bool _attached;
        object _sync;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public SIPMessageLogger()
        {
            _sync = new object();
            _logger = new InternalSIPMessageLogger(this);            
        }


        /// <summary>
        /// Attaches a log watcher to watch the SIP messages.
        /// </summary>
        public void Start()
        {
            lock (_sync)
            {
                if (_attached) return;

                // Protocol level is required for both the general and the SIP log level; codes
                // 30007 and 30009 are registered at Protocol level and would not reach the adapter
                // otherwise.
                LogConfig config = new LogConfig(LogLevel.Protocol);
                config.SIPLogLevel = LogLevel.Protocol;

                // Attach comes before Open, so the adapter is in place when logging starts.
                Logger.Attach(_logger, config);
                Logger.Open();

                // Set only after Attach and Open succeed; if either throws, a later Start tries
                // again.
                _attached = true;
            }
        }

        /// <summary>
        /// Closes SIP message watching.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                // Detach runs even when Start was never called; the flag is cleared either way, so
                // a later Start attaches again.
                Logger.Detach(_logger);
                _attached = false;
            }
        }

        internal void OnSIPMessageReceived(string msg)
        {
            // Copying the delegate first keeps an unsubscribe on another thread from nulling it
            // between the check and the call.
            EventHandler<VoIPEventArgs<string>> handler = SIPMessageReceived;
            if (handler != null)
            {
                handler(this, new VoIPEventArgs<string>(msg));
            }
        }

        internal void OnSIPMessageSent(string msg)
        {
            EventHandler<VoIPEventArgs<string>> handler = SIPMessageSent;
            if (handler != null)
            {
                handler(this, new VoIPEventArgs<string>(msg));
            }
        }
    }



    /// <summary>
    /// Bridges the stack's logger to SIPMessageLogger by forwarding the two protocol log codes and
    /// ignoring every other event.
    /// </summary>
    internal class InternalSIPMessageLogger : ILogger
    {
        SIPMessageLogger _logger;

        public InternalSIPMessageLogger(SIPMessageLogger logger)
        {
            _logger = logger;
        }

        void ILogger.Append(LogEvent logEvent)
        {
            // Only the exact codes 30009 and 30007 are forwarded; the message text is passed on as
            // it was logged.
            if (logEvent.EventCode == 30009) // SIP message received
            {
                _logger.OnSIPMessageReceived(logEvent.Message);
            }
            else if (logEvent.EventCode == 30007) // SIP message sent
            {
                _logger.OnSIPMessageSent(logEvent.Message);
            }
        }
    }
}
