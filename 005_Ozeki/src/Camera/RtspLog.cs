using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki.Camera
{
    /// <summary>
    /// This class define a RtspLog object.
    /// It discloses the IRtspLog interface.
    /// </summary>
    public class RtspLog : IRtspLog
    {
        /// <summary>
        /// Enable log recording when set to true.
        /// Disabling this will not erase current record.
        /// </summary>
        public bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// Exposes the log messages as a list
        /// </summary>
        public List<OzLogMessage> GetHeads()
        {
            // This returns a copy of the internal list, taken under _sync.
            lock (_sync)
            {
                return new List<OzLogMessage>(_messages);
            }
        }


        #region instance
        
        /// <summary>
        /// Synchronization object.
        /// </summary>
        private object _sync;

        /// <summary>
        /// List containing log messages.
        /// </summary>
        private List<OzLogMessage> _messages;
               
        /// <summary>
        /// Adds a log message
        /// </summary>
        /// <param name="msg">New log message</param>
        internal void Add(OzLogMessage msg)
        {
            // List is not thread-safe, so Add, Clear, SaveToFile and Dispose all lock on _sync to
            // avoid interleaving.
            lock (_sync)
            {
                _messages.Add(msg);
            }
        }

        /// <summary>
        /// Clears the log messages
        /// </summary>
        internal void Clear()
        {
            lock (_sync)
            {
                _messages.Clear();
            }
        }
        #endregion

        #region CTor / DTor

        /// <summary>
        /// Constructs a new RtspLog object 
        /// </summary>
        public RtspLog()
        {
            // Logging starts enabled by default.
            Enabled = true;
            _messages = new List<OzLogMessage>();
            _sync = new object();
        }
        #endregion

        #region Write file related

        /// <summary>
        /// Write message to file type txt
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>Returns true when log write was successfull, false otherwise</returns>
        public bool SaveToFile(string path)
        {
            lock (_sync)
            {
                try
                {
                    // The lines are built under the lock, so no entry can be added partway
                    // through. Each message becomes one line via its ToString.
                    List<string> lines = _messages.ConvertAll(x => x.ToString());
                    File.WriteAllLines(path, lines);
                    return true;
                }
                catch (Exception)
                {
                    // Any failure, such as a bad path or an I/O error, yields false and the
                    // exception detail is discarded.
                    return false;
                }
            }
        }
        #endregion
               

        /// <summary>
        /// Releases all resource used by the <see cref="RtspLog"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose"/> when you are finished using
        /// the <see cref="RtspLog"/>. The 
        /// <see cref="Dispose()"/> method leaves the 
        /// <see cref="RtspLog"/> in an unusable state. 
        /// After calling <see cref="Dispose()"/>, you must release all 
        /// references to the <see cref="RtspLog"/> so the 
        /// garbage collector can reclaim the memory that the 
        /// <see cref="RtspLog"/> was occupying.</remarks>
        public void Dispose()
        {
            lock (_sync)
            {
                // Dispose only empties the list; the lock object and the list stay usable
                // afterwards.
                _messages.Clear();
            }
        }
    }
}
