/*
 * Keeps a bounded, lock-guarded in-memory list of log messages, with an RTSP log alongside. Add
 * always stores messages, dropping the oldest once the count reaches MaxLogCount, and raises
 * Logged for each one. Reads through Get return copies only while Enabled is true. SaveToFile
 * writes entries whatever Enabled is.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Camera {
    public class CameraLog {
        /// <summary>
        /// Shared by every instance; used only for the two entries the constructor writes.
        /// </summary>
        static readonly OzLogSource LogSource = OzLogSource.Create("Log");
        List<OzLogMessage> _logs;
        bool _enabled;
        object _sync;

        public event EventHandler<CameraEnableLogArgs> EnableChanged;
        void OnEnableChanged(bool enable) {
            EventHandler<CameraEnableLogArgs> handler = EnableChanged;
            if (handler != null) {
                handler(this, new CameraEnableLogArgs(enable));
            }
        }
        public event EventHandler<CameraLogArgs> Logged;
        void OnLogged(OzLogMessage message) {
            EventHandler<CameraLogArgs> handler = Logged;
            if (handler != null) {
                handler(this, new CameraLogArgs(message));
            }
        }

        public bool Enabled {
            get {
                return _enabled;
            }
            set {
                // EnableChanged fires on every set, even when the value does not change.
                _enabled = value;
                OnEnableChanged(value);
            }
        }
        private int maxLogCount = 1000;

        /// <summary>
        /// Must be at least 1: with 0 the trim loop empties the list and then calls RemoveAt(0) on
        /// an empty list, which throws.
        /// </summary>
        public int MaxLogCount {
            get { return maxLogCount; }
            set { maxLogCount = value; }
        }
        public RtspLog Rtsp { get; private set; }

        public CameraLog() {
            _logs = new List<OzLogMessage>();
            _sync = new object();
            _enabled = false;

            // The triple braces print the version wrapped in literal curly braces; these entries
            // skip Add, so they fire no Logged event and are not trimmed.
            _logs.Add(new OzLogMessage(LogSource, LogLevel.Trace, string.Empty, $"Logger created. Ozeki SDK v{{{Ozeki.Common.VersionHelper.GetSDKVersionString()}}}", false));
            _logs.Add(new OzLogMessage(LogSource, LogLevel.Trace, string.Empty, $"OS: {{{CommonOS.GetOsVersion(false)}}}", false));
            Rtsp = new RtspLog();
        }
        public void Clear() {
            lock (_sync) {
                _logs.Clear();
            }
        }
        public void Add(OzLogMessage message) {
            if (message == null) {
                return;
            }
            lock (_sync) {
                // If MaxLogCount drops from 1000 to 10 while 1000 entries are held, 991 of the
                // oldest are removed, leaving 10 after the append.
                while (_logs.Count >= MaxLogCount) {
                    _logs.RemoveAt(0);
                }
                _logs.Add(message);
                // Handlers run on the adding thread while the lock is held, so other threads
                // calling Add, Get, Clear or SaveToFile wait until they return.
                OnLogged(message);
            }
        }
        public List<OzLogMessage> Get() {
            lock (_sync) {
                if (Enabled) {
                    // Returns a copy, so callers can enumerate it while Add keeps running.
                    return _logs.ToList();
                } else {
                    return new List<OzLogMessage>();
                }
            }
        }
        public List<OzLogMessage> Get(LogLevel level) {
            lock (_sync) {
                if (Enabled) {
                    return _logs.Where(x => x.LogLevel == level).ToList();
                } else {
                    return new List<OzLogMessage>();
                }
            }
        }
        public bool SaveToFile(string path) {
            lock (_sync) {
                try {
                    // Any exception, such as a bad path or denied access, makes the method return
                    // false.
                    List<string> logs = _logs.ConvertAll(x => x.ToString());
                    System.IO.File.WriteAllLines(path, logs);
                    return true;
                } catch (Exception) {
                    return false;
                }
            }
        }
        public bool SaveToFile(string path, LogLevel level) {
            lock (_sync) {
                try {
                    List<string> logs = _logs.Where(x => x.LogLevel == level).ToList().ConvertAll(x => x.ToString());
                    System.IO.File.WriteAllLines(path, logs);
                    return true;
                } catch (Exception) {
                    return false;
                }
            }
        }
        /// <summary>
        /// Releases only Rtsp; the stored messages stay.
        /// </summary>
        public void Dispose() {
            if (Rtsp != null) {
                Rtsp.Dispose();
            }
        }
    }
}
