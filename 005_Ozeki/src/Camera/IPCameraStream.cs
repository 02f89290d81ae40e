using System;
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    /// <summary>
    /// Class for organizing stream data.
    /// Important data of a single stream is streamed inside
    /// of this class.
    /// </summary>
    [DataContract(Name = "IPCameraStream", Namespace = "Ozeki.Camera")]
    public class IPCameraStream : IDisposable
    {
        /// <summary>
        /// The name of the stream
        /// </summary>
        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// The profile token of the camera's stream.
        /// </summary>
        [DataMember]
        public string Token { get; private set; }

        /// <summary>
        /// The stream uri of the camera's stream.
        /// </summary>
        [DataMember]
        public string RtspUri { get; private set; }

        /// <summary>
        /// Constructor of the class
        /// </summary>
        public IPCameraStream()
        {
            // These placeholders mark a stream whose name and profile token were never set;
            // RtspUri stays null until SetRtspUri is called.
            this.Name = "UNKNOWN";
            this.Token = "UNKNOWN";
        }

        /// <summary>
        /// The only way to set the address after construction; the setter is private, so
        /// deserialization also writes it.
        /// </summary>
        internal void SetRtspUri(string rtspUri)
        {
            this.RtspUri = rtspUri;
        }

        /// <summary>
        /// Returns the name of the stream.
        /// </summary>
        /// <returns>
        /// A System.String that represents the stream name.
        /// </returns>
        public override string ToString()
        {
            // ToString gives the name alone, so a list of streams shows "UNKNOWN" for unnamed
            // entries.
            return Name;
        }

        /// <summary>
        /// Dispose the IPCameraStream class
        /// </summary>
        public void Dispose()
        {
        }
    }
}
