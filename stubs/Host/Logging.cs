// Stands in for the host program's logging: log sources, the logger, log messages, the system logger
// and the log consumers. Plain, but working: lines logged to a source reach the consumers registered
// for it (the file consumer appends them to its file) and, unless the source is excluded, the system log.

using System.Text;

namespace Ozeki
{
    /// <summary>
    /// A named source of log lines.
    /// </summary>
    public partial class OzLogSource
    {
        private static readonly Dictionary<string, OzLogSource> _sources = new Dictionary<string, OzLogSource>();
        private static readonly object _sourcesLock = new object();

        private readonly List<OzLogConsumer> _consumers = new List<OzLogConsumer>();

        /// <summary>
        /// The name of the source.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// True when the lines of this source are kept out of the system log.
        /// </summary>
        public bool ExcludedFromSyslog { get; internal set; }

        private OzLogSource(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Returns the log source of that name, creating it when it does not exist yet.
        /// </summary>
        public static OzLogSource Create(string name)
        {
            lock (_sourcesLock)
            {
                if (!_sources.TryGetValue(name ?? "", out OzLogSource source))
                {
                    source = new OzLogSource(name ?? "");
                    _sources.Add(source.Name, source);
                }
                return source;
            }
        }

        /// <summary>
        /// Tells whether a log source of that name exists, and returns it.
        /// </summary>
        public static bool Exists(string id, out OzLogSource source)
        {
            lock (_sourcesLock)
            {
                return _sources.TryGetValue(id ?? "", out source);
            }
        }

        /// <summary>
        /// Adds a consumer that receives every line of this source.
        /// </summary>
        public void AddConsumer(OzLogConsumer consumer)
        {
            lock (_consumers)
            {
                if (consumer != null && !_consumers.Contains(consumer))
                {
                    _consumers.Add(consumer);
                }
            }
        }

        internal OzLogConsumer[] GetConsumers()
        {
            lock (_consumers)
            {
                return _consumers.ToArray();
            }
        }

        /// <summary>
        /// The name of the source.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One log line.
    /// </summary>
    public partial class OzLogMessage
    {
        /// <summary>The source that logged the line (may be null).</summary>
        public OzLogSource Source { get; private set; }

        /// <summary>The level of the line.</summary>
        public LogLevel LogLevel { get; private set; }

        /// <summary>A short caption before the text (may be empty).</summary>
        public string Caption { get; private set; }

        /// <summary>The text of the line.</summary>
        public string Message { get; private set; }

        /// <summary>The flag the caller passed with the line (kept as given).</summary>
        public bool Important { get; private set; }

        /// <summary>When the line was logged.</summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// Creates a log line.
        /// </summary>
        public OzLogMessage(OzLogSource source, LogLevel level, string caption, string message, bool important)
        {
            Source = source;
            LogLevel = level;
            Caption = caption ?? "";
            Message = message ?? "";
            Important = important;
            Time = DateTime.Now;
        }

        /// <summary>
        /// The line as written to a log file: time, level, source, caption and text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Time.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append(' ').Append(LevelName(LogLevel));
            if (Source != null && Source.Name.Length > 0)
            {
                sb.Append(' ').Append(Source.Name).Append(':');
            }
            if (Caption.Length > 0)
            {
                sb.Append(' ').Append(Caption);
            }
            sb.Append(' ').Append(Message);
            return sb.ToString();
        }

        private static string LevelName(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Data: return "DATA";
                case LogLevel.Protocol: return "PROTOCOL";
                case LogLevel.Trace: return "TRACE";
                case LogLevel.Debug: return "DEBUG";
                case LogLevel.Info: return "INFO";
                case LogLevel.Warning: return "WARNING";
                case LogLevel.Error: return "ERROR";
                default: return ((int)level).ToString();
            }
        }
    }

    /// <summary>
    /// Receives log lines.
    /// </summary>
    public abstract partial class OzLogConsumer
    {
        /// <summary>
        /// Takes one log line.
        /// </summary>
        public abstract void Consume(OzLogMessage message);
    }

    /// <summary>
    /// The settings of a file log consumer.
    /// </summary>
    public partial class OzLogConsumerFileConfig
    {
        /// <summary>The path of the log file (relative paths are relative to the working directory).</summary>
        public string Path { get; set; }

        /// <summary>
        /// Creates the settings for a log file at that path.
        /// </summary>
        public OzLogConsumerFileConfig(string path)
        {
            Path = path;
        }
    }

    /// <summary>
    /// Appends log lines to a file, creating its folder when needed.
    /// </summary>
    public partial class OzLogConsumerFile : OzLogConsumer
    {
        private readonly object _fileLock = new object();

        /// <summary>The settings of this consumer.</summary>
        public OzLogConsumerFileConfig Config { get; private set; }

        /// <summary>
        /// Creates a file consumer with those settings.
        /// </summary>
        public OzLogConsumerFile(OzLogConsumerFileConfig config)
        {
            Config = config;
        }

        /// <summary>
        /// Appends the line to the file.
        /// </summary>
        public override void Consume(OzLogMessage message)
        {
            lock (_fileLock)
            {
                string dir = System.IO.Path.GetDirectoryName(Config.Path);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.AppendAllText(Config.Path, message.ToString() + Environment.NewLine);
            }
        }
    }

    /// <summary>
    /// The host's system log: consumers registered per source, and the sources kept out of the syslog.
    /// </summary>
    public static partial class OzSystemLogger
    {
        private static readonly List<OzLogConsumer> _syslogConsumers = new List<OzLogConsumer>();

        /// <summary>
        /// Registers a consumer for the lines of one source.
        /// </summary>
        public static void RegisterLogConsumer(OzLogSource source, OzLogConsumer consumer)
        {
            source?.AddConsumer(consumer);
        }

        /// <summary>
        /// Keeps the lines of that source out of the system log.
        /// </summary>
        public static void ExcludeFromSyslog(OzLogSource source)
        {
            if (source != null)
            {
                source.ExcludedFromSyslog = true;
            }
        }

        /// <summary>
        /// Adds a consumer of the system log (the host's start may print it).
        /// </summary>
        public static void AddSyslogConsumer(OzLogConsumer consumer)
        {
            lock (_syslogConsumers)
            {
                _syslogConsumers.Add(consumer);
            }
        }

        /// <summary>
        /// Removes a consumer of the system log.
        /// </summary>
        public static void RemoveSyslogConsumer(OzLogConsumer consumer)
        {
            lock (_syslogConsumers)
            {
                _syslogConsumers.Remove(consumer);
            }
        }

        internal static void Write(OzLogMessage message)
        {
            if (message.Source != null)
            {
                foreach (OzLogConsumer c in message.Source.GetConsumers())
                {
                    c.Consume(message);
                }
                if (message.Source.ExcludedFromSyslog)
                {
                    return;
                }
            }
            OzLogConsumer[] syslog;
            lock (_syslogConsumers)
            {
                syslog = _syslogConsumers.ToArray();
            }
            foreach (OzLogConsumer c in syslog)
            {
                c.Consume(message);
            }
        }
    }

    /// <summary>
    /// The host's logger.
    /// </summary>
    public static partial class OzLogger
    {
        /// <summary>
        /// The source used when a caller has none of its own.
        /// </summary>
        public static OzLogSource DefaultLogSource { get; } = OzLogSource.Create("System");

        /// <summary>
        /// Logs a line to a source (a null source logs to the system log only).
        /// </summary>
        public static void Log(OzLogSource source, LogLevel level, string message)
        {
            Log(source, level, "", message, false, false);
        }

        /// <summary>
        /// Logs a line to each of the sources.
        /// </summary>
        public static void Log(OzLogSource[] sources, LogLevel level, string message)
        {
            if (sources == null)
            {
                Log((OzLogSource)null, level, message);
                return;
            }
            foreach (OzLogSource source in sources)
            {
                Log(source, level, message);
            }
        }

        /// <summary>
        /// Logs a line with a caption.
        /// </summary>
        public static void Log(OzLogSource source, LogLevel level, string caption, string message)
        {
            Log(source, level, caption, message, false, false);
        }

        /// <summary>
        /// Logs a line with a caption and the two display flags of the host (kept with the line, not acted on).
        /// </summary>
        public static void Log(OzLogSource source, LogLevel level, string caption, string message, bool important, bool notify)
        {
            OzSystemLogger.Write(new OzLogMessage(source, level, caption, message, important));
        }
    }

    /// <summary>
    /// Logging helpers of the host.
    /// </summary>
    public static partial class OzLoggerAdvanced
    {
        /// <summary>
        /// Logs an exception as an error line: the text, then the exception's message.
        /// </summary>
        public static void LogException(OzLogSource source, Exception ex, string message)
        {
            OzLogger.Log(source, LogLevel.Error, (message ?? "") + " " + (ex == null ? "" : ex.GetType().Name + ": " + ex.Message));
        }
    }
}
