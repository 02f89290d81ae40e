using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki.Common
{
    /// <summary>
    /// A named logger of the SDK.
    /// </summary>
    public interface ILog
    {
        /// <summary>The name of the logger.</summary>
        string Name { get; }

        /// <summary>
        /// Logs a message with its code.
        /// </summary>
        void Log(LogLevel level, int code, string message);
    }

    /// <summary>
    /// Receives the SDK's log events while it is attached to <see cref="Logger"/>.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Takes one log event.
        /// </summary>
        void Append(LogEvent logEvent);
    }

    /// <summary>
    /// One log event of the SDK.
    /// </summary>
    public class LogEvent
    {
        /// <summary>The name of the logger that logged it.</summary>
        public string LoggerName { get; private set; }

        /// <summary>The level of the event.</summary>
        public LogLevel Level { get; private set; }

        /// <summary>The log code.</summary>
        public int EventCode { get; private set; }

        /// <summary>The formatted text.</summary>
        public string Message { get; private set; }

        /// <summary>
        /// Creates a log event.
        /// </summary>
        public LogEvent(string loggerName, LogLevel level, int eventCode, string message)
        {
            LoggerName = loggerName;
            Level = level;
            EventCode = eventCode;
            Message = message;
        }
    }

    /// <summary>
    /// The lowest levels an attached <see cref="ILogger"/> receives: one for the SIP codes
    /// (30000-31999) and one for every other code.
    /// </summary>
    public class LogConfig
    {
        /// <summary>The lowest level received for non-SIP codes.</summary>
        public LogLevel LogLevel { get; set; }

        /// <summary>The lowest level received for SIP codes; the same as LogLevel unless set.</summary>
        public LogLevel SIPLogLevel { get; set; }

        /// <summary>
        /// Creates the settings with one lowest level for all codes.
        /// </summary>
        public LogConfig(LogLevel logLevel)
        {
            LogLevel = logLevel;
            SIPLogLevel = logLevel;
        }

        internal bool Accepts(LogEvent logEvent)
        {
            bool sip = logEvent.EventCode >= 30000 && logEvent.EventCode < 32000;
            return logEvent.Level >= (sip ? SIPLogLevel : LogLevel);
        }
    }

    /// <summary>
    /// Delivers the SDK's log events to the attached loggers once logging is opened.
    /// </summary>
    public static class Logger
    {
        private static readonly ConcurrentDictionary<ILogger, LogConfig> _loggers = new ConcurrentDictionary<ILogger, LogConfig>();

        /// <summary>True once <see cref="Open"/> has been called.</summary>
        public static bool Opened { get; private set; }

        /// <summary>
        /// Starts delivering log events.
        /// </summary>
        public static void Open()
        {
            Opened = true;
        }

        /// <summary>
        /// Attaches a logger with its levels (or changes the levels of an attached one).
        /// </summary>
        public static void Attach(ILogger logger, LogConfig config)
        {
            _loggers[logger] = config;
        }

        /// <summary>
        /// Detaches a logger; nothing happens if it is not attached.
        /// </summary>
        public static void Detach(ILogger logger)
        {
            _loggers.TryRemove(logger, out LogConfig _);
        }

        internal static IEnumerable<LogConfig> Configs => _loggers.Values;

        internal static void Append(LogEvent logEvent)
        {
            if (!Opened)
            {
                return;
            }
            foreach (KeyValuePair<ILogger, LogConfig> pair in _loggers)
            {
                if (pair.Value.Accepts(logEvent))
                {
                    pair.Key.Append(logEvent);
                }
            }
        }
    }

    /// <summary>
    /// Questions about the logging settings.
    /// </summary>
    public static class LoggerEx
    {
        /// <summary>
        /// True when an attached logger receives data-level (packet payload) events.
        /// </summary>
        public static bool NetworkTraceLevelEnabled()
        {
            foreach (LogConfig config in Logger.Configs)
            {
                if (config.LogLevel <= LogLevel.Data)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Hands out loggers and keeps the registered log codes with their levels and texts.
    /// </summary>
    public static class LogManager
    {
        private static readonly ConcurrentDictionary<int, OzTuple<LogLevel, string>> _messages = new ConcurrentDictionary<int, OzTuple<LogLevel, string>>();

        /// <summary>
        /// Returns a logger of that name.
        /// </summary>
        public static ILog GetLogger(string name)
        {
            return new Log(name);
        }

        /// <summary>
        /// Registers the level and format text of a log code (a later registration replaces it).
        /// </summary>
        public static void RegisterLogMessage(LogLevel level, int code, string format)
        {
            _messages[code] = new OzTuple<LogLevel, string>(level, format);
        }

        /// <summary>
        /// Logs a registered code with its arguments. An unregistered code is logged at Debug level
        /// with its arguments listed.
        /// </summary>
        public static void LogWithCode(ILog logger, int code, params object[] args)
        {
            if (logger == null)
            {
                return;
            }
            args = args ?? new object[0];
            string text;
            LogLevel level = LogLevel.Debug;
            if (_messages.TryGetValue(code, out OzTuple<LogLevel, string> message))
            {
                level = message.Item1;
                try
                {
                    text = string.Format(message.Item2, args);
                }
                catch (FormatException)
                {
                    text = message.Item2 + " " + string.Join(", ", args);
                }
            }
            else
            {
                text = "Log code " + code + (args.Length > 0 ? ": " + string.Join(", ", args) : "");
            }
            logger.Log(level, code, text);
        }

        /// <summary>
        /// Logs a code given as an enum value (its number is the code).
        /// </summary>
        public static void LogWithCode(ILog logger, Enum code, params object[] args)
        {
            LogWithCode(logger, Convert.ToInt32(code), args);
        }

        private class Log : ILog
        {
            public Log(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            void ILog.Log(LogLevel level, int code, string message)
            {
                Logger.Append(new LogEvent(Name, level, code, message));
            }
        }
    }
}
